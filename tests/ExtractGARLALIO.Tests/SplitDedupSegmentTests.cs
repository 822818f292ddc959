/*
 * Tests splitting PDFs into page_N.pdf files numbered across several source files, the splitter's
 * cancel and pause flags, the moving of byte-identical duplicates, and merging single pages back
 * into segments. Every generated page has a distinct width, so reading the widths back shows which
 * pages ended up in which file and in what order. The splitter flags are static, so tests reset
 * them, inside a finally block wherever a flag is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ExtractGARLALIO.Helpers;
using Xunit;

namespace ExtractGARLALIO.Tests
{
    public class SplitDedupSegmentTests
    {
        [Fact]
        public void Split_NumbersPagesOnAcrossFiles()
        {
            var src = TestPdfs.NewFolder();
            var dest = TestPdfs.NewFolder();
            TestPdfs.TextPages(Path.Combine(src, "a.pdf"), 210, 220, 230);
            TestPdfs.TextPages(Path.Combine(src, "b.pdf"), 240, 250);
            PdfSplitter.ResetRequests();
            var reported = new List<string>();

            // Numbering starts at 1 and the call returns the last number written (3), so the next
            // file starts at last + 1. The callback receives the running page number, the source
            // path, the zero-based index within the source and that source's page count.
            var last = PdfSplitter.SplitToSinglePages(Path.Combine(src, "a.pdf"), dest, 1, false, (g, s, i, n) => reported.Add($"{g}:{Path.GetFileName(s)}:{i}/{n}"));
            Assert.Equal(3, last);
            last = PdfSplitter.SplitToSinglePages(Path.Combine(src, "b.pdf"), dest, last + 1, false, (g, s, i, n) => reported.Add($"{g}:{Path.GetFileName(s)}:{i}/{n}"));
            Assert.Equal(5, last);

            Assert.Equal(new[] { "1:a.pdf:0/3", "2:a.pdf:1/3", "3:a.pdf:2/3", "4:b.pdf:0/2", "5:b.pdf:1/2" }, reported);
            var widths = Enumerable.Range(1, 5).Select(n => TestPdfs.PageWidths(Path.Combine(dest, $"page_{n}.pdf")).Single()).ToArray();
            Assert.Equal(new[] { 210, 220, 230, 240, 250 }, widths);
        }

        [Fact]
        public async Task Split_CancelThrowsAndPauseHoldsUntilCleared()
        {
            var src = TestPdfs.NewFolder();
            var dest = TestPdfs.NewFolder();
            var pdf = Path.Combine(src, "a.pdf");
            TestPdfs.TextPages(pdf, 210, 220);
            try
            {
                // With cancel already set, the split throws OperationCanceledException before
                // writing any page file.
                PdfSplitter.CancelRequested = true;
                Assert.Throws<OperationCanceledException>(() => PdfSplitter.SplitToSinglePages(pdf, dest, 1, false, null));
                Assert.Empty(Directory.GetFiles(dest));

                PdfSplitter.ResetRequests();
                PdfSplitter.PauseRequested = true;
                // With pause set, the run is expected to wait: after 500 ms it has neither
                // finished nor written a file, and clearing the flag lets it finish with 2 pages.
                var run = Task.Run(() => PdfSplitter.SplitToSinglePages(pdf, dest, 1, false, null));
                await Task.Delay(500);
                Assert.False(run.IsCompleted);
                Assert.Empty(Directory.GetFiles(dest));
                PdfSplitter.PauseRequested = false;
                Assert.Equal(2, await run);

                // An existing page file is not overwritten unless asked.
                Assert.Throws<IOException>(() => PdfSplitter.SplitToSinglePages(pdf, dest, 1, false, null));
            }
            finally { PdfSplitter.ResetRequests(); }
        }

        [Fact]
        public void Dedupe_MovesByteIdenticalCopyAndKeepsFirst()
        {
            var src = TestPdfs.NewFolder();
            var dest = TestPdfs.NewFolder();
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            TestPdfs.TextPages(Path.Combine(src, "a.pdf"), 210);
            // The copy sits in a subfolder, so the duplicate search must look below the top folder
            // and compare content, not names.
            File.Copy(Path.Combine(src, "a.pdf"), Path.Combine(src, "sub", "copy.pdf"));
            TestPdfs.TextPages(Path.Combine(src, "c.pdf"), 230);

            // Only the later copy is moved into dest/Duplicate Files; a.pdf stays, and so does
            // c.pdf, whose content differs.
            var moved = PdfDeduplicator.MoveDuplicatePdfs(src, dest, "Duplicate Files");

            Assert.Equal(new[] { Path.Combine(dest, "Duplicate Files", "copy.pdf") }, moved);
            Assert.True(File.Exists(Path.Combine(src, "a.pdf")));
            Assert.True(File.Exists(Path.Combine(src, "c.pdf")));
            Assert.False(File.Exists(Path.Combine(src, "sub", "copy.pdf")));
        }

        /// <summary>
        /// Makes one source with widths 210, 220, ... (200 + n × 10), splits it into page_1 to
        /// page_N in the same folder, and deletes the source so only page files remain.
        /// </summary>
        private static string SplitPages(int count)
        {
            var folder = TestPdfs.NewFolder();
            var all = Path.Combine(folder, "all.pdf.src");
            TestPdfs.TextPages(all, Enumerable.Range(1, count).Select(n => 200 + n * 10).ToArray());
            PdfSplitter.ResetRequests();
            PdfSplitter.SplitToSinglePages(all, folder, 1, false, null);
            File.Delete(all);
            return folder;
        }

        [Fact]
        public void Segments_MergeInPageOrderWithinPageLimit()
        {
            var folder = SplitPages(11);
            var output = Path.Combine(folder, "merged_pdfs");

            // With a 100 MB size limit and a page limit of 4, the 11 pages group as 4, 4 and 3
            // into merged_1 to merged_3, in page order.
            var created = PdfSizeSegmenter.MergeSinglePagesIntoSegments(folder, 100, 4, "merged", false, null, output);

            Assert.Equal(new[] { "merged_1.pdf", "merged_2.pdf", "merged_3.pdf" }, created.Select(Path.GetFileName));
            Assert.Equal(new[] { 210, 220, 230, 240 }, TestPdfs.PageWidths(created[0]));
            Assert.Equal(new[] { 250, 260, 270, 280 }, TestPdfs.PageWidths(created[1]));
            Assert.Equal(new[] { 290, 300, 310 }, TestPdfs.PageWidths(created[2]));
        }

        [Fact]
        public void Segments_SplitBySizeLimit()
        {
            var folder = SplitPages(5);
            var largest = Directory.GetFiles(folder, "page_*.pdf").Max(f => new FileInfo(f).Length);
            // Room for two pages but not three.
            var maxMb = largest * 2.5 / (1024.0 * 1024.0);

            // A page limit of 0 is accepted and leaves the size limit alone to decide, so 5 pages
            // give segments of 2, 2 and 1.
            var created = PdfSizeSegmenter.MergeSinglePagesIntoSegments(folder, maxMb, 0, "merged", false, null, Path.Combine(folder, "merged_pdfs"));

            Assert.Equal(new[] { 2, 2, 1 }, created.Select(f => TestPdfs.PageWidths(f).Length));
            Assert.Equal(new[] { 210, 220, 230, 240, 250 }, created.SelectMany(TestPdfs.PageWidths));
        }

        [Fact]
        public void Segments_RejectInvalidArguments()
        {
            var folder = TestPdfs.NewFolder();
            // A size limit of 0 and a negative page limit are out of range; a missing folder and a
            // whitespace path are rejected with their own exception types.
            Assert.Throws<ArgumentOutOfRangeException>(() => PdfSizeSegmenter.MergeSinglePagesIntoSegments(folder, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => PdfSizeSegmenter.MergeSinglePagesIntoSegments(folder, 1, -1));
            Assert.Throws<DirectoryNotFoundException>(() => PdfSizeSegmenter.MergeSinglePagesIntoSegments(Path.Combine(folder, "missing"), 1));
            Assert.Throws<ArgumentException>(() => PdfSizeSegmenter.MergeSinglePagesIntoSegments(" ", 1));
        }
    }
}
