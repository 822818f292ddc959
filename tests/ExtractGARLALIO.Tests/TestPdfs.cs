using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExtractGARLALIO.Tests
{
    /// <summary>
    /// Makes test PDFs with Ghostscript from small PostScript programs, and temporary folders.
    /// </summary>
    internal static class TestPdfs
    {
        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "garlalio-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>One page per width given (in points, 400 high), each with a line of text.</summary>
        public static void TextPages(string path, params int[] widths)
        {
            var ps = new StringBuilder();
            foreach (var w in widths)
            {
                ps.Append($"<< /PageSize [{w} 400] >> setpagedevice ");
                ps.Append($"/Helvetica findfont 20 scalefont setfont 20 200 moveto (Page width {w}) show showpage ");
            }
            Make(path, ps.ToString());
        }

        /// <summary>A page with a filled shape and no text.</summary>
        public static void ShapePage(string path)
        {
            Make(path, "<< /PageSize [300 300] >> setpagedevice 0 0 1 setrgbcolor 50 50 200 200 rectfill showpage");
        }

        /// <summary>A page holding a colour noise image of size x size pixels drawn 1 inch square.</summary>
        public static void ImagePage(string path, int size)
        {
            Make(path, "<< /PageSize [72 72] >> setpagedevice 1 srand 72 72 scale " +
                $"{size} {size} 8 [{size} 0 0 {size} 0 0] {{ {size * 3} string dup length 1 sub 0 1 3 -1 roll {{ 1 index exch rand 256 mod put }} for }} false 3 colorimage showpage");
        }

        /// <summary>
        /// A PDF written by hand with one page per font, each font a made-up name that is not
        /// embedded, so Ghostscript reports loading a substitute for every page.
        /// </summary>
        public static void UnembeddedFontPages(string path, int pages)
        {
            const string content = "BT /F1 12 Tf 10 50 Td (Text) Tj ET";
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(i => (4 + 2 * i) + " 0 R")) + $"] /Count {pages} /MediaBox [0 0 200 100] >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream"
            };
            for (var i = 0; i < pages; i++)
            {
                objects.Add($"<< /Type /Page /Parent 2 0 R /Contents 3 0 R /Resources << /Font << /F1 {5 + 2 * i} 0 R >> >> >>");
                objects.Add($"<< /Type /Font /Subtype /Type1 /BaseFont /Font{i} >>");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new StringBuilder();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Append(pdf.Length.ToString("D10")).Append(" 00000 n \n");
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n").Append(offsets);
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        }

        private static void Make(string path, string postScript)
        {
            var psFile = path + ".ps";
            File.WriteAllText(psFile, postScript);
            var psi = new ProcessStartInfo("gs", $"-q -dSAFER -dBATCH -dNOPAUSE -sDEVICE=pdfwrite -sOutputFile=\"{path}\" \"{psFile}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException("gs failed: " + err);
            }
            File.Delete(psFile);
        }

        /// <summary>Page widths in points of every page of the PDF, in order.</summary>
        public static int[] PageWidths(string path)
        {
            using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                return doc.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(p => (int)Math.Round(p.Width.Point, 0, MidpointRounding.AwayFromZero)).ToArray();
        }
    }
}
