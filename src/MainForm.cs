/*
 * Runs a window where a question bank file dropped onto the paper label is loaded into the grid,
 * and the user orders or removes its categories before generating an exam paper and an answer file
 * into a time-stamped folder. A bank is accepted only when RecordSet reports no duplicate
 * questions; otherwise the duplicates go into a text report that is then opened. The recordSet
 * field is the state the handlers share, and the generate and reset buttons have nothing to work
 * on until a drop sets it. A BackgroundWorker started in the constructor reads the processor id
 * off the UI thread and then points the side browser at a page with it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

public sealed class MainForm : Form
{
    /// <summary>
    /// Stays null until a dropped bank passes the duplicate check; a rejected drop leaves the
    /// previous bank in place.
    /// </summary>
    private RecordSet recordSet;
    /// <summary>
    /// Root for both the duplicate report and the Answers folder.
    /// </summary>
    private string baseDirectory;
    private IContainer components;
    private DataGridView gridRecords;
    private SplitContainer splitMain;
    private SplitContainer splitRight;
    private Button buttonRandom;
    private Label labelPaper;
    private ListBox listSections;
    private Button buttonMoveUp;
    private Button buttonMoveDown;
    private TableLayoutPanel layoutPanel;
    private Button buttonReset;
    private Button buttonRemove;
    private WebBrowser browserAd;

    public MainForm()
    {
        InitializeComponent();
        // The worker starts only after InitializeComponent, so browserAd already exists when its
        // completion handler runs.
        baseDirectory = Application.StartupPath;
        var worker = new BackgroundWorker();
        worker.DoWork += OnLoadAd;
        worker.RunWorkerCompleted += OnAdLoaded;
        worker.RunWorkerAsync();
    }

    private void OnGridDataError(object sender, DataGridViewDataErrorEventArgs e)
    {
        // Because a handler is attached, the grid does not show its default error dialog, and the
        // error is otherwise ignored.
        e.Cancel = false;
    }

    private void OnPaperDragDrop(object sender, DragEventArgs e)
    {
        var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
        // Only the first dropped path is used; any further files are ignored.
        if (paths != null && paths.Length >= 1)
        {
            // FileShare.ReadWrite lets the bank be read even while another program holds it open
            // for writing.
            using (var bankStream = new FileStream(paths[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var records = new RecordSet(bankStream);
                List<string> duplicates = records.FindDuplicateQuestions();
                if (duplicates.Count > 0)
                {
                    // The report has a fixed name, and FileMode.Create overwrites the previous
                    // report each time.
                    string reportPath = Path.Combine(baseDirectory, "CanNotRecognize.txt");
                    using (FileStream reportStream = new FileStream(reportPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(reportStream))
                        {
                            streamWriter.WriteLine("存在问题的答案如下：");
                            int number = 1;
                            foreach (string question in duplicates)
                            {
                                streamWriter.WriteLine($"{number}.\t{question}");
                                number++;
                            }
                        }
                    }
                    MessageBox.Show($"发现{duplicates.Count}个问题在答题库里面不唯一，这些问题已经存放在{reportPath}文件");
                    Process.Start(reportPath);
                }
                else
                {
                    // All of these run inside the using block, so the stream is still open while
                    // Prepare, GetTable and GetCategories run.
                    recordSet = records;
                    labelPaper.Text = paths[0];
                    recordSet.Prepare();
                    gridRecords.DataSource = recordSet.GetTable();
                    listSections.Items.Clear();
                    listSections.Items.AddRange(recordSet.GetCategories());
                }
            }
        }
    }

    private void OnPaperDragEnter(object sender, DragEventArgs e)
    {
        // Any non-empty file list is accepted here; the file's type is not checked until the drop.
        var paths = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (paths != null && paths.Length >= 1)
        {
            e.Effect = DragDropEffects.All;
        }
        else
        {
            e.Effect = DragDropEffects.None;
        }
    }

    private void OnRandomClick(object sender, EventArgs e)
    {
        if (recordSet == null)
        {
            MessageBox.Show("请拖入试卷首先");
        }
        else
        {
            // The folder name has one-second resolution, so two clicks within the same second use
            // the same folder.
            string folder = Path.Combine(baseDirectory, "Answers", DateTime.Now.ToString("yyyy年MM月dd日HH点mm分ss秒"));

            // Sections are passed in the list's current order, which is the order the user set
            // with the move buttons.
            List<string> sections = new List<string>();
            foreach (object item in listSections.Items)
            {
                sections.Add(item as string);
            }
            recordSet.GeneratePaper(sections.ToArray(), Path.Combine(folder, "ExamPaper.docx"), Path.Combine(folder, "Answers.docx"));
            MessageBox.Show($"生成试卷{folder}成功");
            Process.Start("Explorer", folder);
        }
    }

    private void OnMoveUpClick(object sender, EventArgs e)
    {
        int index = listSections.SelectedIndex;
        // Covers both no selection (-1) and the top item. For example, index 2 swaps with 1 and
        // the selection follows to 1.
        if (index <= 0)
        {
            return;
        }
        else
        {
            object item = listSections.Items[index];
            listSections.Items[index] = listSections.Items[index - 1];
            listSections.Items[index - 1] = item;
            listSections.SelectedIndex = index - 1;
        }
    }

    private void OnMoveDownClick(object sender, EventArgs e)
    {
        int index = listSections.SelectedIndex;
        // SelectedIndex is -1 when nothing is selected, and the last item has nowhere to move.
        if (index == -1 || index == listSections.Items.Count - 1)
        {
            return;
        }
        else
        {
            object item = listSections.Items[index];
            listSections.Items[index] = listSections.Items[index + 1];
            listSections.Items[index + 1] = item;
            listSections.SelectedIndex = index + 1;
        }
    }

    private void OnRemoveClick(object sender, EventArgs e)
    {
        int index = listSections.SelectedIndex;
        if (index >= 0)
        {
            listSections.Items.RemoveAt(index);
        }
    }

    private void OnResetClick(object sender, EventArgs e)
    {
        if (recordSet == null)
        {
            return;
        }
        listSections.Items.Clear();
        // Reloads the full category list from the bank, discarding any reordering or removals.
        listSections.Items.AddRange(recordSet.GetCategories());
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Left pane holds the browser; the right pane is split into a fixed-height top strip and the
    /// grid below. In the top strip, the drop label, the section list and the generate button each
    /// span all four rows, while the four small buttons stack in the third column.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(MainForm));
        gridRecords = new DataGridView();
        splitMain = new SplitContainer();
        splitRight = new SplitContainer();
        layoutPanel = new TableLayoutPanel();
        buttonReset = new Button();
        labelPaper = new Label();
        buttonRandom = new Button();
        buttonMoveDown = new Button();
        listSections = new ListBox();
        buttonMoveUp = new Button();
        buttonRemove = new Button();
        browserAd = new WebBrowser();
        ((ISupportInitialize)gridRecords).BeginInit();
        ((ISupportInitialize)splitMain).BeginInit();
        splitMain.Panel1.SuspendLayout();
        splitMain.Panel2.SuspendLayout();
        splitMain.SuspendLayout();
        ((ISupportInitialize)splitRight).BeginInit();
        splitRight.Panel1.SuspendLayout();
        splitRight.Panel2.SuspendLayout();
        splitRight.SuspendLayout();
        layoutPanel.SuspendLayout();
        SuspendLayout();
        // Under Mono, binding a table of several columns in AllCells mode throws while the grid
        // holds its row for new entries, so the grid shows the bank without one.
        gridRecords.AllowUserToAddRows = false;
        gridRecords.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
        gridRecords.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        gridRecords.Dock = DockStyle.Fill;
        gridRecords.Location = new System.Drawing.Point(0, 0);
        gridRecords.Name = "dataGridView1";
        gridRecords.RowHeadersWidth = 51;
        gridRecords.RowTemplate.Height = 27;
        gridRecords.Size = new System.Drawing.Size(618, 421);
        gridRecords.TabIndex = 0;
        gridRecords.DataError += new DataGridViewDataErrorEventHandler(OnGridDataError);
        splitMain.BorderStyle = BorderStyle.FixedSingle;
        splitMain.Dock = DockStyle.Fill;
        splitMain.Location = new System.Drawing.Point(0, 0);
        splitMain.Name = "splitContainer1";
        splitMain.Panel1.Controls.Add(browserAd);
        splitMain.Panel2.Controls.Add(splitRight);
        splitMain.Size = new System.Drawing.Size(929, 540);
        splitMain.SplitterDistance = 305;
        splitMain.TabIndex = 1;
        splitRight.Dock = DockStyle.Fill;
        splitRight.FixedPanel = FixedPanel.Panel1;
        splitRight.Location = new System.Drawing.Point(0, 0);
        splitRight.Name = "splitContainer2";
        splitRight.Orientation = Orientation.Horizontal;
        splitRight.Panel1.Controls.Add(layoutPanel);
        splitRight.Panel2.Controls.Add(gridRecords);
        splitRight.Size = new System.Drawing.Size(618, 538);
        splitRight.SplitterDistance = 113;
        splitRight.TabIndex = 0;
        layoutPanel.ColumnCount = 4;
        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 70f));
        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15f));
        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 5f));
        layoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10f));
        layoutPanel.Controls.Add(buttonReset, 2, 3);
        layoutPanel.Controls.Add(labelPaper, 0, 0);
        layoutPanel.Controls.Add(buttonRandom, 3, 0);
        layoutPanel.Controls.Add(buttonMoveDown, 2, 1);
        layoutPanel.Controls.Add(listSections, 1, 0);
        layoutPanel.Controls.Add(buttonMoveUp, 2, 0);
        layoutPanel.Controls.Add(buttonRemove, 2, 2);
        layoutPanel.Dock = DockStyle.Fill;
        layoutPanel.Location = new System.Drawing.Point(0, 0);
        layoutPanel.Name = "tableLayoutPanel1";
        layoutPanel.RowCount = 4;
        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
        layoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
        layoutPanel.Size = new System.Drawing.Size(618, 113);
        layoutPanel.TabIndex = 6;
        buttonReset.Dock = DockStyle.Fill;
        buttonReset.Location = new System.Drawing.Point(527, 87);
        buttonReset.Name = "bClear";
        buttonReset.Size = new System.Drawing.Size(24, 23);
        buttonReset.TabIndex = 6;
        buttonReset.Text = "重置";
        buttonReset.UseVisualStyleBackColor = true;
        buttonReset.Click += new EventHandler(OnResetClick);
        labelPaper.AllowDrop = true;
        labelPaper.BorderStyle = BorderStyle.FixedSingle;
        labelPaper.Cursor = Cursors.Hand;
        labelPaper.Dock = DockStyle.Fill;
        labelPaper.Font = new System.Drawing.Font("微软雅黑", 20f, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.World, 134);
        labelPaper.ForeColor = System.Drawing.Color.DodgerBlue;
        labelPaper.Location = new System.Drawing.Point(3, 0);
        labelPaper.Name = "lTest";
        layoutPanel.SetRowSpan(labelPaper, 4);
        labelPaper.Size = new System.Drawing.Size(426, 113);
        labelPaper.TabIndex = 2;
        labelPaper.Text = "试卷";
        labelPaper.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        labelPaper.DragDrop += new DragEventHandler(OnPaperDragDrop);
        labelPaper.DragEnter += new DragEventHandler(OnPaperDragEnter);
        buttonRandom.AutoSize = true;
        buttonRandom.Dock = DockStyle.Fill;
        buttonRandom.Location = new System.Drawing.Point(557, 3);
        buttonRandom.Name = "bRandom";
        layoutPanel.SetRowSpan(buttonRandom, 4);
        buttonRandom.Size = new System.Drawing.Size(58, 107);
        buttonRandom.TabIndex = 0;
        buttonRandom.Text = "生成\r\n题目";
        buttonRandom.UseVisualStyleBackColor = true;
        buttonRandom.Click += new EventHandler(OnRandomClick);
        buttonMoveDown.Dock = DockStyle.Fill;
        buttonMoveDown.Location = new System.Drawing.Point(527, 31);
        buttonMoveDown.Name = "bMoveBack";
        buttonMoveDown.Size = new System.Drawing.Size(24, 22);
        buttonMoveDown.TabIndex = 5;
        buttonMoveDown.Text = "下移";
        buttonMoveDown.UseVisualStyleBackColor = true;
        buttonMoveDown.Click += new EventHandler(OnMoveDownClick);
        listSections.BorderStyle = BorderStyle.None;
        listSections.Dock = DockStyle.Fill;
        listSections.FormattingEnabled = true;
        listSections.ItemHeight = 15;
        listSections.Location = new System.Drawing.Point(435, 3);
        listSections.Name = "lbList";
        layoutPanel.SetRowSpan(listSections, 4);
        listSections.Size = new System.Drawing.Size(86, 107);
        listSections.TabIndex = 3;
        buttonMoveUp.Dock = DockStyle.Fill;
        buttonMoveUp.Location = new System.Drawing.Point(527, 3);
        buttonMoveUp.Name = "bMoveUp";
        buttonMoveUp.Size = new System.Drawing.Size(24, 22);
        buttonMoveUp.TabIndex = 4;
        buttonMoveUp.Text = "上移";
        buttonMoveUp.UseVisualStyleBackColor = true;
        buttonMoveUp.Click += new EventHandler(OnMoveUpClick);
        buttonRemove.Dock = DockStyle.Fill;
        buttonRemove.Location = new System.Drawing.Point(527, 59);
        buttonRemove.Name = "bRemove";
        buttonRemove.Size = new System.Drawing.Size(24, 22);
        buttonRemove.TabIndex = 7;
        buttonRemove.Text = "删除";
        buttonRemove.UseVisualStyleBackColor = true;
        buttonRemove.Click += new EventHandler(OnRemoveClick);
        browserAd.Dock = DockStyle.Fill;
        browserAd.Location = new System.Drawing.Point(0, 0);
        browserAd.MinimumSize = new System.Drawing.Size(20, 20);
        browserAd.Name = "wbAD";
        browserAd.ScriptErrorsSuppressed = true;
        browserAd.Size = new System.Drawing.Size(303, 538);
        browserAd.TabIndex = 0;
        browserAd.Url = new System.Uri("", UriKind.Relative);
        AutoScaleDimensions = new System.Drawing.SizeF(8f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(929, 540);
        Controls.Add(splitMain);
        FormBorderStyle = FormBorderStyle.Fixed3D;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        Name = "FormMain";
        Text = "超级随机";
        ((ISupportInitialize)gridRecords).EndInit();
        splitMain.Panel1.ResumeLayout(false);
        splitMain.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitMain).EndInit();
        splitMain.ResumeLayout(false);
        splitRight.Panel1.ResumeLayout(false);
        splitRight.Panel2.ResumeLayout(false);
        ((ISupportInitialize)splitRight).EndInit();
        splitRight.ResumeLayout(false);
        layoutPanel.ResumeLayout(false);
        layoutPanel.PerformLayout();
        ResumeLayout(false);
    }

    /// <summary>
    /// This handler runs on the BackgroundWorker's thread, not the UI thread, so it only reads the
    /// processor id.
    /// </summary>
    private void OnLoadAd(object sender, DoWorkEventArgs e)
    {
        e.Result = BuildInfo.GetCpuId();
    }

    /// <summary>
    /// Runs on the UI thread; where the processor id could not be read the ad stays empty.
    /// </summary>
    private void OnAdLoaded(object sender, RunWorkerCompletedEventArgs e)
    {
        // Reading e.Result when e.Error is set would rethrow the worker's exception, so the error
        // case is skipped.
        if (e.Error == null)
        {
            // Null target frame and null post data make this a plain GET inside the control, with
            // the extra header string sent along.
            browserAd.Navigate("https://ads.example/SuperRandomQuestion/?cpuid=" + e.Result, null, null, "User-Agent: SampleStudio SuperRandomQuestion - 超级随机!");
        }
    }
}
