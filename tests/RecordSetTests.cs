/*
 * Checks RecordSet on in-memory banks. One test covers how repeated questions are found by title
 * together with 作者 and 来源 where those columns exist. The other covers paper generation, whose
 * random order is checked only through sorted titles and matching numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.XWPF.UserModel;
using Xunit;

public class RecordSetTests
{
    [Fact]
    public void ReportsEachQuestionThatIsNotUnique()
    {
        string[] header = { "题型", "题目", "答案", "作者", "来源" };
        // 甲 occurs three times and 乙 twice, the second time under another 题型, which is not part of
        // the key. Each is reported once, in first-seen order.
        Assert.Equal(new[] { "甲", "乙" }, Bank.Load(header,
            new[] { "单选题", "甲", "1", "张", "课本" },
            new[] { "单选题", "乙", "2", "张", "课本" },
            new[] { "判断题", "乙", "3", "张", "课本" },
            new[] { "单选题", "甲", "4", "张", "课本" },
            new[] { "单选题", "甲", "5", "张", "课本" }).FindDuplicateQuestions());
        // The empty rows are skipped on load, and the two 甲 rows differ in 来源.
        Assert.Empty(Bank.Load(header,
            new[] { "单选题", "甲", "1", "张", "课本" },
            new[] { "", "", "", "", "" },
            new[] { "单选题", "甲", "1", "张", "练习册" },
            new[] { "", "", "", "", "" }).FindDuplicateQuestions());
        // Without 作者 and 来源 columns those parts of the key are null, so the title alone decides.
        Assert.Equal(new[] { "甲" }, Bank.Load(new[] { "题型", "题目", "答案" },
            new[] { "单选题", "甲", "1" },
            new[] { "单选题", "甲", "2" }).FindDuplicateQuestions());
    }

    [Fact]
    public void PaperHoldsTheGivenSectionsAndAnswersMatchByNumber()
    {
        RecordSet bank = Bank.Load(new[] { "题型", "题目", "答案" },
            new[] { "A", "a1", "答a1" },
            new[] { "B", "b1", "答b1" },
            new[] { "A", "a2", "答a2" },
            new[] { "C", "c1", "答c1" },
            new[] { "A", "a3", "答a3" },
            new[] { "C", "c2", "答c2" });
        bank.Prepare();
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "Answers");
        // Only C and A are asked for, in that order, so B must not appear.
        bank.GeneratePaper(new[] { "C", "A" }, Path.Combine(folder, "ExamPaper.docx"), Path.Combine(folder, "Answers.docx"));
        string[] paper = Read(Path.Combine(folder, "ExamPaper.docx"));
        string[] answers = Read(Path.Combine(folder, "Answers.docx"));

        Assert.Equal(paper.Length, answers.Length);
        var sections = new List<List<string>>();
        int number = 1;
        // Paper and answer paragraphs pair one to one. A line starting with the next number is a
        // question, and any other line is a section heading.
        for (int i = 0; i < paper.Length; i++)
        {
            string prefix = number + ". ";
            if (paper[i].StartsWith(prefix))
            {
                string title = paper[i].Substring(prefix.Length);
                sections.Last().Add(title);
                // Each answer here is 答 followed by its title, so the answer line at the same
                // index must match.
                Assert.Equal(prefix + "答" + title, answers[i]);
                number++;
            }
            else
            {
                sections.Add(new List<string> { paper[i] });
                Assert.Equal(paper[i], answers[i]);
            }
        }
        // Titles are sorted within each section because their order is shuffled.
        Assert.Equal(new[] { "C c1 c2", "A a1 a2 a3" }, sections.Select(s => s[0] + " " + string.Join(" ", s.Skip(1).OrderBy(t => t))));
    }

    private static string[] Read(string path)
    {
        using (var stream = File.OpenRead(path))
        {
            return new XWPFDocument(stream).Paragraphs.Select(p => p.Text).ToArray();
        }
    }
}
