/*
 * Builds xlsx workbooks in memory from rows of strings, each string one text cell, so tests can
 * hand question banks to RecordSet without a file.
 */
using System.IO;
using NPOI.XSSF.UserModel;

/// <summary>
/// Writes a question bank in memory: the first row holds the headers.
/// </summary>
internal static class Bank
{
    public static byte[] Write(params string[][] rows)
    {
        var workbook = new XSSFWorkbook();
        var sheet = workbook.CreateSheet();
        for (int r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r);
            for (int c = 0; c < rows[r].Length; c++)
            {
                row.CreateCell(c).SetCellValue(rows[r][c]);
            }
        }
        using (var stream = new MemoryStream())
        {
            workbook.Write(stream);
            return stream.ToArray();
        }
    }

    public static RecordSet Load(params string[][] rows)
    {
        // A fresh stream over the bytes starts at position zero, ready to read.
        return new RecordSet(new MemoryStream(Write(rows)));
    }
}
