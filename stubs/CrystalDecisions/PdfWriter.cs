// A plain stand-in for the Crystal Reports engine, not the real SAP product:
// writes lines of text as a small PDF (Helvetica, uncompressed, Letter pages).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// Writes lines of text to a PDF, as many pages as they need.
    /// </summary>
    internal static class PdfWriter
    {
        private const int LinesPerPage = 60;
        private const int MaxLineLength = 90;

        internal static MemoryStream Write(IEnumerable<string> lines)
        {
            List<string> pageLines = new List<string>();
            foreach (string line in lines)
            {
                foreach (string part in (line ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
                {
                    string rest = part;
                    while (rest.Length > MaxLineLength)
                    {
                        pageLines.Add(rest.Substring(0, MaxLineLength));
                        rest = rest.Substring(MaxLineLength);
                    }

                    pageLines.Add(rest);
                }
            }

            // Objects: 1 catalog, 2 page tree, 3 font, then a page and its content per page.
            int pageCount = (pageLines.Count + LinesPerPage - 1) / LinesPerPage;
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pageCount; i++)
            {
                kids.Append(i == 0 ? "" : " ").Append(4 + 2 * i).Append(" 0 R");
            }

            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            AddObject(pdf, offsets, "<< /Type /Catalog /Pages 2 0 R >>");
            AddObject(pdf, offsets, "<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>");
            AddObject(pdf, offsets, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pageCount; i++)
            {
                StringBuilder content = new StringBuilder("BT /F1 10 Tf 12 TL 40 756 Td\n");
                for (int j = i * LinesPerPage; j < pageLines.Count && j < (i + 1) * LinesPerPage; j++)
                {
                    content.Append('(').Append(Escape(pageLines[j])).Append(") Tj T*\n");
                }

                content.Append("ET");
                AddObject(pdf, offsets, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents "
                    + (5 + 2 * i) + " 0 R >>");
                AddObject(pdf, offsets, "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }

            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(offsets.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }

            pdf.Append("trailer\n<< /Size ").Append(offsets.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");

            // Every character is Latin-1 by now, so offsets in characters are offsets in bytes.
            return new MemoryStream(Encoding.Latin1.GetBytes(pdf.ToString()));
        }

        private static void AddObject(StringBuilder pdf, List<int> offsets, string body)
        {
            offsets.Add(pdf.Length);
            pdf.Append(offsets.Count).Append(" 0 obj\n").Append(body).Append("\nendobj\n");
        }

        /// <summary>
        /// Escapes a line for a PDF string; characters outside printable Latin-1 become '?'.
        /// </summary>
        private static string Escape(string line)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in line)
            {
                if (c == '(' || c == ')' || c == '\\')
                {
                    escaped.Append('\\').Append(c);
                }
                else
                {
                    escaped.Append((c >= ' ' && c <= '~') || (c >= '\u00A0' && c <= '\u00FF') ? c : '?');
                }
            }

            return escaped.ToString();
        }
    }
}
