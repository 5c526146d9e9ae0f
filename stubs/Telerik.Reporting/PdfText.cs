// Part of the Telerik Reporting stand-in: writes lines of text as a plain PDF document (Helvetica, 60 lines a page).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telerik.Reporting
{
    internal static class PdfText
    {
        public static byte[] Write(IList<string> lines)
        {
            List<string> objects = new List<string>();
            List<List<string>> pages = new List<List<string>>();
            for (int i = 0; i < Math.Max(1, lines.Count); i += 60) pages.Add(lines.Skip(i).Take(60).ToList());
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add(null);
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            List<int> pageIds = new List<int>();
            foreach (List<string> page in pages)
            {
                StringBuilder content = new StringBuilder("BT /F1 9 Tf 36 806 Td 12 TL\n");
                foreach (string line in page) content.Append("(" + Escape(line) + ") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Length " + Encoding.ASCII.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                int contentId = objects.Count;
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + contentId + " 0 R >>");
                pageIds.Add(objects.Count);
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pageIds.Select(id => id + " 0 R")) + "] /Count " + pageIds.Count + " >>";
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(Encoding.ASCII.GetByteCount(pdf.ToString()));
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = Encoding.ASCII.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string text)
        {
            StringBuilder s = new StringBuilder();
            foreach (char c in text ?? "")
            {
                if (c == '(' || c == ')' || c == '\\') s.Append('\\');
                // Characters outside ASCII become '?' here, while Telerik's PDF rendering keeps
                // Unicode text through embedded fonts.
                s.Append(c < 128 ? c : '?');
            }
            return s.ToString();
        }
    }
}
