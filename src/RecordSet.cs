using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.XWPF.UserModel;

internal sealed class RecordSet
{
    private static readonly Random random = new Random();

    private DataTable table;

    private List<string> categories;

    private Dictionary<string, List<RecordKey>> questions;

    private Dictionary<RecordKey, string> answers;

    /// <summary>
    /// Reads the first worksheet: its first row holds the headers and every later row that is not
    /// empty is one question, each cell kept as its text.
    /// </summary>
    public RecordSet(Stream stream)
    {
        ISheet sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
        var formatter = new DataFormatter();
        IRow header = sheet.GetRow(sheet.FirstRowNum);
        table = new DataTable();
        for (int i = 0; i < header.LastCellNum; i++)
        {
            table.Columns.Add(formatter.FormatCellValue(header.GetCell(i)));
        }
        for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
        {
            IRow row = sheet.GetRow(r);
            if (row != null)
            {
                string[] values = Enumerable.Range(0, table.Columns.Count).Select(i => formatter.FormatCellValue(row.GetCell(i))).ToArray();
                // A row of empty cells, such as a bordered row below the questions, holds no question.
                if (values.Any(value => value.Length > 0))
                {
                    table.Rows.Add(values);
                }
            }
        }
    }

    public List<string> FindDuplicateQuestions()
    {
        var counts = new Dictionary<RecordKey, int>();
        var order = new List<RecordKey>();
        foreach (DataRow row in table.Rows)
        {
            RecordKey key = GetKey(row);
            int count;
            counts.TryGetValue(key, out count);
            if (count == 0)
            {
                order.Add(key);
            }
            counts[key] = count + 1;
        }
        return order.Where(key => counts[key] > 1).Select(key => key.GetTitle()).ToList();
    }

    /// <summary>
    /// Groups the questions by 题型 and maps each key to its 答案, so every key must be unique.
    /// </summary>
    public void Prepare()
    {
        categories = new List<string>();
        questions = new Dictionary<string, List<RecordKey>>();
        answers = new Dictionary<RecordKey, string>();
        foreach (DataRow row in table.Rows)
        {
            string category = (string)row["题型"];
            RecordKey key = GetKey(row);
            if (!questions.ContainsKey(category))
            {
                categories.Add(category);
                questions.Add(category, new List<RecordKey>());
            }
            questions[category].Add(key);
            answers.Add(key, (string)row["答案"]);
        }
    }

    public DataTable GetTable()
    {
        return table;
    }

    public string[] GetCategories()
    {
        return categories.ToArray();
    }

    /// <summary>
    /// Writes the given sections in their order, each one's questions shuffled, numbered through the
    /// whole paper; the answer sheet repeats the headings and numbers with each 答案.
    /// </summary>
    public void GeneratePaper(string[] categories, string paperPath, string answersPath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(paperPath));
        Directory.CreateDirectory(Path.GetDirectoryName(answersPath));
        var paper = new XWPFDocument();
        var sheet = new XWPFDocument();
        int number = 1;
        foreach (string category in categories)
        {
            AddParagraph(paper, category);
            AddParagraph(sheet, category);
            foreach (RecordKey key in questions[category].OrderBy(key => random.Next()))
            {
                AddParagraph(paper, $"{number}. {key.GetTitle()}");
                AddParagraph(sheet, $"{number}. {answers[key]}");
                number++;
            }
        }
        Save(paper, paperPath);
        Save(sheet, answersPath);
    }

    private static RecordKey GetKey(DataRow row)
    {
        return new RecordKey(GetText(row, "题目"), GetText(row, "作者"), GetText(row, "来源"));
    }

    /// <summary>
    /// Returns null where the bank has no such column.
    /// </summary>
    private static string GetText(DataRow row, string column)
    {
        return row.Table.Columns.Contains(column) ? (string)row[column] : null;
    }

    private static void AddParagraph(XWPFDocument document, string text)
    {
        document.CreateParagraph().CreateRun().SetText(text);
    }

    private static void Save(XWPFDocument document, string path)
    {
        using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            document.Write(stream);
        }
    }
}
