/*
 * Drives the main form through its controls, found by name, clicking buttons with PerformClick and
 * raising drag events through reflection on Control's protected handlers. The button tests seed
 * the section list with A, B, C and check item order and selection after each click. The drop test
 * writes a bank to a temporary xlsx and drops it on the label, then checks the grid, label text
 * and sections. It then drops a bank with a repeated question and expects a report file while the
 * first bank stays in use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
    [Fact]
    public void StartShowsTitleAndIcon()
    {
        using (var form = new MainForm())
        {
            form.Show();
            Assert.True(form.Visible);
            Assert.Equal("超级随机", form.Text);
            // The placeholder icon is blank, unlike the default one.
            using (Bitmap icon = form.Icon.ToBitmap())
            {
                Assert.Equal(new Size(16, 16), icon.Size);
                Assert.Equal(0, icon.GetPixel(8, 8).A);
            }
        }
    }

    [Fact]
    public void ButtonsMoveAndRemoveTheSelectedSection()
    {
        using (var form = new MainForm())
        {
            ListBox list = ShowWithSections(form);
            // With B selected at index 1, moving up gives B, A, C with B at 0. Two moves back
            // carry B to index 2. Removing it leaves nothing selected.
            list.SelectedIndex = 1;
            Click(form, "bMoveUp");
            AssertSections(list, 0, "B", "A", "C");
            Click(form, "bMoveBack");
            Click(form, "bMoveBack");
            AssertSections(list, 2, "A", "C", "B");
            Click(form, "bRemove");
            AssertSections(list, -1, "A", "C");
        }
    }

    [Fact]
    public void ButtonsChangeNothingAtTheEdges()
    {
        using (var form = new MainForm())
        {
            ListBox list = ShowWithSections(form);
            // With no selection, every button must leave A, B, C alone. After that, the first item
            // can't move up and the last can't move back.
            list.SelectedIndex = -1;
            Click(form, "bMoveUp");
            Click(form, "bMoveBack");
            Click(form, "bRemove");
            Click(form, "bClear");
            AssertSections(list, -1, "A", "B", "C");
            list.SelectedIndex = 0;
            Click(form, "bMoveUp");
            AssertSections(list, 0, "A", "B", "C");
            list.SelectedIndex = 2;
            Click(form, "bMoveBack");
            AssertSections(list, 2, "A", "B", "C");
        }
    }

    [Fact]
    public void DropLoadsTheBank()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        File.WriteAllBytes(path, Bank.Write(
            new[] { "题型", "题目", "答案", "备注" },
            new[] { "单选题", "一加一", "二", "易" },
            new[] { "判断题", "地球是圆的", "对", "" },
            new[] { "单选题", "二加二", "四", "" }));
        using (var form = new MainForm())
        {
            form.Show();
            var label = Find<Label>(form, "lTest");
            // Text data must be refused and a file drop accepted. Raise returns the Effect that
            // the handler left.
            Assert.Equal(DragDropEffects.None, Raise(label, "OnDragEnter", new DataObject(DataFormats.Text, "试卷")));
            Assert.Equal(DragDropEffects.All, Raise(label, "OnDragEnter", new DataObject(DataFormats.FileDrop, new[] { path })));
            Raise(label, "OnDragDrop", new DataObject(DataFormats.FileDrop, new[] { path }));

            var grid = Find<DataGridView>(form, "dataGridView1");
            // The new-row placeholder is not counted, so the three bank rows give three.
            Assert.Equal(3, grid.Rows.Cast<DataGridViewRow>().Count(row => !row.IsNewRow));
            Assert.Equal("易", grid.Rows[0].Cells["备注"].Value);
            Assert.Equal(path, label.Text);
            var list = Find<ListBox>(form, "lbList");
            // Sections appear in order of first appearance, so 单选题 comes before 判断题 even though it
            // occurs again later.
            AssertSections(list, -1, "单选题", "判断题");

            // A bank whose question is not unique goes to the report and leaves the loaded one in use.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            // The private field is pointed at the fresh folder by reflection, and the report is
            // looked for there.
            typeof(MainForm).GetField("baseDirectory", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, folder);
            // The same path now holds a bank in which 甲 repeats under the same key.
            File.WriteAllBytes(path, Bank.Write(new[] { "题型", "题目", "答案" }, new[] { "单选题", "甲", "1" }, new[] { "单选题", "甲", "2" }));
            // This is the Windows Forms timer, whose ticks run on the UI thread while the modal
            // message box pumps messages.
            using (var timer = new Timer { Interval = 100 })
            {
                // The drop shows a message box, which the timer closes.
                timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(open => open != form).ToList().ForEach(open => open.Close());
                timer.Start();
                // Under Mono, opening the report with the shell fails once it is written.
                Record.Exception(() => Raise(label, "OnDragDrop", new DataObject(DataFormats.FileDrop, new[] { path })));
            }
            // The report lists the repeated title as its number, a period, a tab and the title.
            Assert.Contains("1.\t甲", File.ReadAllText(Path.Combine(folder, "CanNotRecognize.txt")));
            // The rejected bank had only 单选题, yet after remove and clear both sections of the
            // first bank must be listed.
            list.SelectedIndex = 0;
            Click(form, "bRemove");
            Click(form, "bClear");
            AssertSections(list, -1, "单选题", "判断题");
        }
    }

    private static ListBox ShowWithSections(MainForm form)
    {
        form.Show();
        var list = Find<ListBox>(form, "lbList");
        list.Items.AddRange(new object[] { "A", "B", "C" });
        return list;
    }

    private static T Find<T>(MainForm form, string name) where T : Control
    {
        // Searching with true includes nested containers. Index 0 throws if no control has that
        // name.
        return (T)form.Controls.Find(name, true)[0];
    }

    private static void Click(MainForm form, string button)
    {
        Find<Button>(form, button).PerformClick();
    }

    private static void AssertSections(ListBox list, int selected, params string[] sections)
    {
        // Both the item order and the selected index must match.
        Assert.Equal(sections, list.Items.Cast<string>());
        Assert.Equal(selected, list.SelectedIndex);
    }

    private static DragDropEffects Raise(Control control, string method, IDataObject data)
    {
        // Allowed effect is All and the starting effect is None, so a handler that sets nothing
        // yields None.
        var e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
        // The drag handlers are protected, so they are called through reflection.
        typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        return e.Effect;
    }
}
