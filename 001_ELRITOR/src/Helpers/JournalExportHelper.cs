/*
 * Writes journal tables to CSV or PDF files in a per-user folder and opens that folder. Callers
 * get a path from CreateTimestampedPath, then pass it with the column headers and rows of cell
 * text to ExportCsv or ExportPdf. Both exporters use the headers as the column set and read the
 * rows once. GetJournalsDirectory creates the folder on each call, so every path it returns has an
 * existing parent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using MigraDoc.Rendering;
using PdfSharp.Pdf;

namespace ELRITOR.Helpers;

public static class JournalExportHelper
{
    private const string PdfFontName = "Arial";

    public static string GetJournalsDirectory()
    {
        string root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "PRIRONOR",
            "ELRITOR",
            "Журналы");
        Directory.CreateDirectory(root);
        return root;
    }

    public static string CreateTimestampedPath(string extension)
    {
        // Windows file names cannot contain colons, so the time uses dots, and the hour has no
        // leading zero. Two exports in the same second get the same path.
        string fileName = $"{DateTime.Now:yyyy_MM_dd H.mm.ss}{extension}";
        return Path.Combine(GetJournalsDirectory(), fileName);
    }

    public static void ExportCsv(
        string path,
        string[] headers,
        IEnumerable<string[]> rows)
    {
        // The file is overwritten, not appended to, and Encoding.UTF8 writes a byte-order mark
        // first.
        using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
        {
            // Headers are written as given; only row cells pass through EscapeCsv.
            writer.WriteLine(string.Join(";", headers));
            foreach (string[] row in rows)
            {
                writer.WriteLine(string.Join(";", row.Select(EscapeCsv)));
            }
        }
    }

    public static void ExportPdf(
        string path,
        string title,
        string[] headers,
        IEnumerable<string[]> rows)
    {
        Document document = new Document();
        document.Info.Title = title;

        Style normalStyle = document.Styles["Normal"];
        normalStyle.Font.Name = PdfFontName;
        normalStyle.Font.Size = 8;

        Section section = document.AddSection();
        // A4 landscape is 29.7 cm wide, so 1 cm margins on each side leave 27.7 cm, the total
        // width that SuggestColumnWidths hands out.
        section.PageSetup.PageFormat = PageFormat.A4;
        section.PageSetup.Orientation = Orientation.Landscape;
        section.PageSetup.LeftMargin = Unit.FromCentimeter(1.0);
        section.PageSetup.RightMargin = Unit.FromCentimeter(1.0);
        section.PageSetup.TopMargin = Unit.FromCentimeter(1.0);
        section.PageSetup.BottomMargin = Unit.FromCentimeter(1.0);

        Paragraph titleParagraph = section.AddParagraph(title);
        titleParagraph.Format.Font.Name = PdfFontName;
        titleParagraph.Format.Font.Size = 14;
        titleParagraph.Format.Font.Bold = true;
        titleParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        Paragraph metaParagraph = section.AddParagraph(
            $"Сформировано: {DateTime.Now:dd.MM.yyyy HH:mm:ss}");
        metaParagraph.Format.Font.Name = PdfFontName;
        metaParagraph.Format.SpaceAfter = Unit.FromCentimeter(0.4);

        Table table = section.AddTable();
        table.Borders.Width = 0.5;
        table.Borders.Color = Colors.Gray;
        table.Rows.LeftIndent = 0;

        double[] columnWidths = SuggestColumnWidths(headers.Length);
        foreach (double width in columnWidths)
        {
            table.AddColumn(Unit.FromCentimeter(width));
        }

        Row headerRow = table.AddRow();
        // HeadingFormat makes MigraDoc repeat this row at the top of each page the table runs
        // onto.
        headerRow.HeadingFormat = true;
        headerRow.Shading.Color = Colors.LightGray;
        headerRow.Format.Font.Name = PdfFontName;
        headerRow.Format.Font.Bold = true;
        for (int i = 0; i < headers.Length; i++)
        {
            headerRow.Cells[i].AddParagraph(headers[i] ?? string.Empty)
                .Format.Font.Name = PdfFontName;
            headerRow.Cells[i].VerticalAlignment = VerticalAlignment.Center;
        }

        foreach (string[] rowValues in rows)
        {
            Row row = table.AddRow();
            row.Format.Font.Name = PdfFontName;
            for (int i = 0; i < headers.Length; i++)
            {
                // Rows shorter than the headers are padded with empty cells and extra values are
                // dropped, so every row has exactly headers.Length cells.
                string value = i < rowValues.Length ? rowValues[i] ?? string.Empty : string.Empty;
                row.Cells[i].AddParagraph(value).Format.Font.Name = PdfFontName;
                row.Cells[i].VerticalAlignment = VerticalAlignment.Center;
            }
        }

        // The Core build of PDFsharp finds no font by itself; the program runs on Windows, so it
        // takes Arial from the Windows fonts (setting the same value again is allowed).
        PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
        // True asks for Unicode output; the fonts are embedded, so Cyrillic renders even where
        // Arial is absent.
        PdfDocumentRenderer renderer = new PdfDocumentRenderer(true)
        {
            Document = document
        };
        renderer.RenderDocument();
        renderer.PdfDocument.Save(path);
    }

    public static void OpenJournalsDirectory()
    {
        string directory = GetJournalsDirectory();
        // UseShellExecute opens the folder with the shell's default handler instead of trying to
        // run it as a program.
        Process.Start(new ProcessStartInfo(directory) { UseShellExecute = true });
    }

    private static string EscapeCsv(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // A semicolon would split the cell into two columns, so each one becomes a comma; a null
        // cell becomes empty.
        return value.Replace(";", ",");
    }

    /// <summary>
    /// Both fixed layouts add up to 27.7 cm: 3.5 + 4.5 + 15.7 + 4.0, and 2.5 + 4.0 + 3.5 + 10.7 +
    /// 4.0 + 3.0. Any other count shares the width equally, so 5 columns get 5.54 cm each. Math.Max
    /// keeps 0 columns from dividing by zero, and that case yields an empty array.
    /// </summary>
    private static double[] SuggestColumnWidths(int columnCount)
    {
        switch (columnCount)
        {
            case 4:
                return new[] { 3.5, 4.5, 15.7, 4.0 };
            case 6:
                return new[] { 2.5, 4.0, 3.5, 10.7, 4.0, 3.0 };
            default:
                double equalWidth = 27.7 / Math.Max(columnCount, 1);
                return Enumerable.Repeat(equalWidth, columnCount).ToArray();
        }
    }
}
