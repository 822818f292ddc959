/*
 * Tests flattening and compression on real PDFs, each test in a fresh temporary folder. The pause
 * and cancel requests are static flags shared between runs, so each test calls ResetRequests
 * before a run. Tests that set PauseRequested also reset it in a finally block, so a failed
 * assertion cannot leave the flag set for later tests. A paused run is expected to write a state
 * file recording the last processed page index. The next run is expected to resume from that file
 * and delete it once it completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ExtractGARLALIO.Helpers;
using Xunit;

namespace ExtractGARLALIO.Tests
{
    public class FlattenCompressTests
    {
        /// <summary>
        /// Reads the text layer of the first page; after flattening it is expected to hold only
        /// whitespace.
        /// </summary>
        private static string PageText(string path)
        {
            using (var doc = PdfiumViewer.PdfDocument.Load(path)) return doc.GetPdfText(0);
        }

        /// <summary>
        /// Opens the file read-only in Import mode and checks the document info dictionary for the
        /// /FlattenedBy key, which marks a page the flattener has already rasterized.
        /// </summary>
        private static bool IsStamped(string path)
        {
            using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                return doc.Info.Elements.ContainsKey("/FlattenedBy");
        }

        [Fact]
        public void Flatten_RasterizesTextPageOnlyAndSkipsStampedPageNextRun()
        {
            var folder = TestPdfs.NewFolder();
            var text = Path.Combine(folder, "page_1.pdf");
            var shape = Path.Combine(folder, "page_2.pdf");
            TestPdfs.TextPages(text, 250);
            TestPdfs.ShapePage(shape);
            // The shape page has no text, so its bytes are kept to prove that the run leaves it
            // untouched.
            var shapeBytes = File.ReadAllBytes(shape);
            Assert.Contains("Page width 250", PageText(text));
            PdfFlattener.ResetRequests();

            Assert.Equal(FlattenResult.Completed, PdfFlattener.FlattenPagesInFolder(folder, null, 100));

            Assert.True(IsStamped(text));
            // An empty text layer shows the page content was replaced by an image.
            Assert.True(string.IsNullOrWhiteSpace(PageText(text)));
            using (var doc = PdfiumViewer.PdfDocument.Load(text))
                Assert.Equal(new SizeF(250, 400), doc.PageSizes[0]);
            Assert.Equal(shapeBytes, File.ReadAllBytes(shape));
            // A run that completes leaves no state file behind.
            Assert.False(File.Exists(Path.Combine(folder, "flatten.state.json")));

            var flattened = File.ReadAllBytes(text);
            // The second run sees the stamp and must leave the flattened file byte-identical
            // instead of rasterizing it again.
            Assert.Equal(FlattenResult.Completed, PdfFlattener.FlattenPagesInFolder(folder, null, 100));
            Assert.Equal(flattened, File.ReadAllBytes(text));
        }

        [Fact]
        public void Flatten_PausedRunResumesFromStateFile()
        {
            var folder = TestPdfs.NewFolder();
            TestPdfs.TextPages(Path.Combine(folder, "page_1.pdf"), 210);
            TestPdfs.TextPages(Path.Combine(folder, "page_2.pdf"), 220);
            try
            {
                PdfFlattener.ResetRequests();
                // With pause set before the start, the run is expected to stop after one page:
                // index 1 is recorded, page_1 is stamped and page_2 is not.
                PdfFlattener.PauseRequested = true;
                Assert.Equal(FlattenResult.Paused, PdfFlattener.FlattenPagesInFolder(folder, null, 50));
                Assert.Contains("\"lastProcessedPageIndex\":1", File.ReadAllText(Path.Combine(folder, "flatten.state.json")));
                Assert.True(IsStamped(Path.Combine(folder, "page_1.pdf")));
                Assert.False(IsStamped(Path.Combine(folder, "page_2.pdf")));

                PdfFlattener.ResetRequests();
                var reported = new List<int>();
                // The resumed run is expected to call the progress callback twice, each time with
                // 100, and then finish page_2.
                Assert.Equal(FlattenResult.Completed, PdfFlattener.FlattenPagesInFolder(folder, (p, f) => reported.Add(p), 50));
                Assert.Equal(new[] { 100, 100 }, reported);
                Assert.True(IsStamped(Path.Combine(folder, "page_2.pdf")));
                Assert.False(File.Exists(Path.Combine(folder, "flatten.state.json")));
            }
            finally { PdfFlattener.ResetRequests(); }
        }
        /// <summary>
        /// A page numbered 0 must still be flattened when no state file exists yet.
        /// </summary>
        [Fact]
        public void Flatten_PageNumberedZeroIsFlattenedOnAFirstRun()
        {
            var folder = TestPdfs.NewFolder();
            var page = Path.Combine(folder, "page_0.pdf");
            TestPdfs.TextPages(page, 200);
            PdfFlattener.ResetRequests();

            Assert.Equal(FlattenResult.Completed, PdfFlattener.FlattenPagesInFolder(folder, null, 50));
            Assert.True(IsStamped(page));
        }

        /// <summary>
        /// Builds one-inch pages, each holding a 600 by 600 colour noise image, so reducing the
        /// resolution to 72 gives a large drop in file size.
        /// </summary>
        private static string ImageFolder(int pages)
        {
            var folder = TestPdfs.NewFolder();
            for (var n = 1; n <= pages; n++) TestPdfs.ImagePage(Path.Combine(folder, $"page_{n}.pdf"), 600);
            return folder;
        }

        [Fact]
        public void Compress_MakesImagePagesSmallerAndValid()
        {
            var folder = ImageFolder(2);
            var before = Directory.GetFiles(folder).ToDictionary(f => f, f => new FileInfo(f).Length);
            PdfCompressor.ResetRequests();

            Assert.Equal(CompressResult.Completed, PdfCompressor.CompressPagesInFolder(folder, null, 72, 85, "No Change"));

            foreach (var file in before.Keys)
            {
                // Each file must shrink to less than half its old length (integer division of the
                // old byte count).
                Assert.True(new FileInfo(file).Length < before[file] / 2, file);
                // Page geometry is kept at 72 points wide.
                Assert.Equal(new[] { 72 }, TestPdfs.PageWidths(file));
            }
            // No temporary or extra files may remain beside the two pages.
            Assert.Equal(2, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public async Task Compress_FinishesWhenGhostscriptFillsItsOutputPipe()
        {
            // Ghostscript prints a line per page and per substituted font on standard output:
            // 700 such pages give more than a pipe holds.
            var folder = TestPdfs.NewFolder();
            var page = Path.Combine(folder, "page_1.pdf");
            TestPdfs.UnembeddedFontPages(page, 700);
            PdfCompressor.ResetRequests();

            // Runs on a worker thread so that a hang shows up as a two-minute timeout instead of
            // blocking the test run.
            var run = Task.Run(() => PdfCompressor.CompressPagesInFolder(folder, null, 72));
            // WhenAny returns whichever task ends first; if the delay wins, compression did not
            // finish.
            Assert.True(await Task.WhenAny(run, Task.Delay(TimeSpan.FromMinutes(2))) == run, "compression did not finish");
            Assert.Equal(CompressResult.Completed, await run);
            // All 700 pages must survive compression.
            Assert.Equal(700, TestPdfs.PageWidths(page).Length);
            Assert.Single(Directory.GetFiles(folder));
        }

        [Fact]
        public void Compress_GrayscaleLeavesNoColour()
        {
            var folder = ImageFolder(1);
            var page = Path.Combine(folder, "page_1.pdf");
            PdfCompressor.ResetRequests();

            // The page is rendered at 72 dpi afterwards, and every pixel is checked.
            Assert.Equal(CompressResult.Completed, PdfCompressor.CompressPagesInFolder(folder, null, 72, 85, "Convert to Grayscale"));

            using (var doc = PdfiumViewer.PdfDocument.Load(page))
            using (var image = (Bitmap)doc.Render(0, 72, 72, 72, 72, PdfiumViewer.PdfRenderFlags.Annotations))
            {
                var colourful = 0;
                for (var y = 0; y < image.Height; y++)
                    for (var x = 0; x < image.Width; x++)
                    {
                        var c = image.GetPixel(x, y);
                        // A pixel counts as grey only when its red, green and blue channels are
                        // all equal.
                        if (c.R != c.G || c.G != c.B) colourful++;
                    }
                Assert.Equal(0, colourful);
            }
        }

        [Fact]
        public void Compress_PausedRunResumesFromNextPage()
        {
            var folder = ImageFolder(2);
            var second = Path.Combine(folder, "page_2.pdf");
            var secondBytes = File.ReadAllBytes(second);
            try
            {
                PdfCompressor.ResetRequests();
                // The pause is expected after the first page: index 1 is recorded and page_2 keeps
                // its original bytes.
                PdfCompressor.PauseRequested = true;
                Assert.Equal(CompressResult.Paused, PdfCompressor.CompressPagesInFolder(folder, null, 72));
                Assert.Contains("\"lastProcessedPageIndex\":1", File.ReadAllText(Path.Combine(folder, "compress.state.json")));
                Assert.Equal(secondBytes, File.ReadAllBytes(second));

                PdfCompressor.ResetRequests();
                var files = new List<string>();
                Assert.Equal(CompressResult.Completed, PdfCompressor.CompressPagesInFolder(folder, (p, f) => files.Add(Path.GetFileName(f)), 72));
                // The resumed run reports page_2.pdf and then a final call with an empty file
                // name; page_1 is not reported again.
                Assert.Equal(new[] { "page_2.pdf", "" }, files);
                Assert.True(new FileInfo(second).Length < secondBytes.Length / 2);
                Assert.False(File.Exists(Path.Combine(folder, "compress.state.json")));
            }
            finally { PdfCompressor.ResetRequests(); }
        }
    }
}
