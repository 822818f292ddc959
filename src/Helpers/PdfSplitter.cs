using System;
using System.IO;
using System.Threading;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// Static helper that writes every page of a PDF to its own page_N.pdf, with N counting on
    /// across calls so pages from many files never share a number.
    /// </summary>
    internal static class PdfSplitter
    {
        // When true, splitting waits between pages until the flag is cleared.
        public static volatile bool PauseRequested = false;
        // When true, splitting stops by throwing OperationCanceledException.
        public static volatile bool CancelRequested = false;

        /// <summary>Reset request flags (call before starting a new operation).</summary>
        public static void ResetRequests()
        {
            PauseRequested = false;
            CancelRequested = false;
        }

        /// <summary>
        /// Splits <paramref name="sourcePdf"/> into destDir\page_{n}.pdf, n starting at
        /// <paramref name="firstPageNumber"/>, and returns the last number written (firstPageNumber - 1
        /// for a file without pages). Progress is reported per page as (page number, source path,
        /// page index, pages in source). An existing page file is replaced only when
        /// <paramref name="overwrite"/> is true; otherwise it throws IOException.
        /// </summary>
        public static long SplitToSinglePages(string sourcePdf, string destDir, long firstPageNumber, bool overwrite, Action<long, string, int, int> progress = null)
        {
            if (string.IsNullOrWhiteSpace(sourcePdf)) throw new ArgumentException("sourcePdf must be provided.", nameof(sourcePdf));
            if (!File.Exists(sourcePdf)) throw new FileNotFoundException("Source PDF not found.", sourcePdf);
            if (string.IsNullOrWhiteSpace(destDir)) throw new ArgumentException("destDir must be provided.", nameof(destDir));
            Directory.CreateDirectory(destDir);

            var pageNumber = firstPageNumber - 1;
            using (var src = PdfReader.Open(sourcePdf, PdfDocumentOpenMode.Import))
            {
                var pagesCount = src.PageCount;
                for (var i = 0; i < pagesCount; i++)
                {
                    // Pause holds here, between pages; a cancel also ends a pause.
                    while (PauseRequested && !CancelRequested) Thread.Sleep(100);
                    if (CancelRequested) throw new OperationCanceledException("Split cancelled.");

                    pageNumber++;
                    var outPath = Path.Combine(destDir, "page_" + pageNumber + ".pdf");
                    if (!overwrite && File.Exists(outPath)) throw new IOException("Page file already exists: " + outPath);

                    using (var single = new PdfDocument())
                    {
                        single.AddPage(src.Pages[i]);
                        single.Save(outPath);
                    }
                    progress?.Invoke(pageNumber, sourcePdf, i, pagesCount);
                }
            }
            return pageNumber;
        }
    }
}
