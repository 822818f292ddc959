using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// Static helper that concatenates page_N.pdf files in numeric order into as few outputs as the
    /// size and page limits allow.
    /// </summary>
    internal static class PdfSizeSegmenter
    {
        /// <summary>
        /// Merge page_*.pdf files in a folder into as few PDFs as possible while
        /// respecting a maximum output size per file. Files are emitted as
        /// outputPrefix_#.pdf in the provided output folder (or sourceFolder's
        /// "merged_pdfs" subfolder if outputFolder is null).
        /// maxPages parameter:
        ///  - 0 -> no page limit (only size)
        ///  - -1 -> not allowed; maxPages must be positive or 0
        ///  - positive -> max pages per output
        /// Returns list of created output file paths.
        /// </summary>
        public static List<string> MergeSinglePagesIntoSegments(
            string sourceFolder,
            double maxSizeMb,
            int maxPages = 0,
            string outputPrefix = "merged",
            bool overwrite = false,
            Action<int, string> progress = null,
            string outputFolder = null)
        {
            if (string.IsNullOrWhiteSpace(sourceFolder))
                throw new ArgumentException("sourceFolder must be provided.", nameof(sourceFolder));
            if (!Directory.Exists(sourceFolder))
                throw new DirectoryNotFoundException(sourceFolder);
            // The size limit must be positive, because a non-positive byte limit would put every
            // page in a file of its own.
            if (maxSizeMb <= 0) throw new ArgumentOutOfRangeException(nameof(maxSizeMb), "maxSizeMb must be > 0.");
            if (maxPages < 0) throw new ArgumentOutOfRangeException(nameof(maxPages), "maxPages cannot be negative.");

            // Enforce license limits (if license present)
            try
            {
                // A licensed cap can only lower the requested size limit, never raise it. If the
                // license lookup fails, the caller's limit is used unchanged.
                var features = ExtractGARLALIO.LicenseHelpers.GetLicensedFeatures();
                if (features != null)
                {
                    if (maxSizeMb > features.MaxOutputMb)
                        maxSizeMb = features.MaxOutputMb;
                }
            }
            catch { }

            // Example: 9.5 MB gives 9961472 bytes. The fraction is truncated when converting to
            // Int64.
            var maxBytes = (long)(maxSizeMb * 1024.0 * 1024.0);
            var created = new List<string>();

            // Gather page_*.pdf files and sort by numeric page index
            var files = Directory.GetFiles(sourceFolder, "*.pdf", SearchOption.TopDirectoryOnly);

            // Build a mapping of page index (1..N) -> file path when filenames
            // follow the page_{n}.pdf convention. This guarantees we read pages
            // strictly in the expected order even if the file system returns
            // entries in an unexpected order.
            var pageFileMap = new Dictionary<int, string>();
            var pageNameRegex = new Regex("^page_(\\d+)\\.pdf$", RegexOptions.IgnoreCase);
            foreach (var f in files)
            {
                var name = Path.GetFileName(f);
                var m = pageNameRegex.Match(name);
                if (m.Success && int.TryParse(m.Groups[1].Value, out var idx))
                {
                    // Index 0 is ignored, and for names that parse to the same number (page_1 and
                    // page_01) only the first one listed is kept.
                    if (idx >= 1 && !pageFileMap.ContainsKey(idx))
                    {
                        pageFileMap[idx] = f;
                    }
                }
            }

            if (pageFileMap.Count == 0)
            {
                // No page_*.pdf files found. Ensure the output folder exists so
                // callers see a valid location and return no files.
                var tentative = outputFolder ?? Path.Combine(sourceFolder, "merged_pdfs");
                try { Directory.CreateDirectory(tentative); } catch { }
                return created;
            }

            // Build ordered list starting from page 1
            var orderedFiles = pageFileMap.Keys.OrderBy(k => k).ToList().Select(i => pageFileMap[i]).ToList();

            // We'll determine total pages by opening each ordered file once (fast) and
            // caching the page counts to avoid opening them twice.
            var totalPages = 0;
            // The per-file page counts are kept so that, if a file later fails to merge, progress
            // can still move forward by the pages it was counted with.
            var pageCountMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var f in orderedFiles)
            {
                try
                {
                    using (var doc = PdfReader.Open(f, PdfDocumentOpenMode.Import))
                    {
                        var count = Math.Max(0, doc.PageCount);
                        pageCountMap[f] = count;
                        totalPages += count;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Warning: unable to read page file '" + f + "' to count pages: " + ex.Message);
                    pageCountMap[f] = 0;
                }
            }

            // Determine output folder and ensure it exists
            var finalOutFolder = outputFolder ?? Path.Combine(sourceFolder, "merged_pdfs");
            Directory.CreateDirectory(finalOutFolder);

            // The output folder is created even when there is nothing to merge, but the old
            // outputs are kept in that case.
            if (totalPages == 0) return created;

            // Always clear existing merged outputs for this prefix before writing new
            // files. Any file matching '{prefix}_*.pdf' in the merged folder will be
            // removed, regardless of the overwrite flag.
            try
            {
                // All old {prefix}_*.pdf files are removed regardless of the overwrite flag, so
                // part numbering restarts at 1 and no stale parts remain mixed with new ones.
                var toRemove = Directory.GetFiles(finalOutFolder, outputPrefix + "_*.pdf", SearchOption.TopDirectoryOnly);
                foreach (var f in toRemove)
                {
                    try { File.Delete(f); }
                    catch (Exception ex) { Console.WriteLine("Warning: unable to delete existing merged file '" + f + "': " + ex.Message); }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning: failed to clear merged folder '" + finalOutFolder + "': " + ex.Message);
            }

            PdfDocument current = null;
            long currentSize = 0;
            var partIndex = 1;
            var processed = 0;

            try
            {
                foreach (var file in orderedFiles)
                {
                    // Estimate source file size to avoid repeated FileInfo calls in loop
                    long srcLen = 0;
                    try { srcLen = new FileInfo(file).Length; } catch { srcLen = 0; }

                    try
                    {
                        using (var src = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                        {
                            var pagesCount = src.PageCount;
                            for (var p = 0; p < pagesCount; p++)
                            {
                                if (current == null) current = new PdfDocument();

                                // Estimate raw byte impact by evenly proportioning file size
                                var estimated = pagesCount > 0 ? srcLen / Math.Max(1, pagesCount) : 0L;
                                var willExceedPages = maxPages > 0 && current.PageCount >= maxPages;
                                var willExceedSize = currentSize + estimated > maxBytes;

                                // If adding this page would violate size or page limits, start a new file
                                if (current.PageCount > 0 && (willExceedSize || willExceedPages))
                                {
                                    // Save current
                                    var outPath = Path.Combine(finalOutFolder, string.Format("{0}_{1}.pdf", outputPrefix, partIndex++));
                                    if (!overwrite)
                                    {
                                        // With overwrite off, an existing name gets a " (n)"
                                        // suffix. Since the old parts were just deleted, this
                                        // mainly matters for files that could not be deleted.
                                        outPath = GetUniqueFilePath(outPath);
                                    }
                                    using (var fs = File.Create(outPath))
                                    {
                                        current.Save(fs, false);
                                    }
                                    created.Add(outPath);

                                    current.Dispose();
                                    current = new PdfDocument();
                                    currentSize = 0;
                                }

                                current.AddPage(src.Pages[p]);
                                currentSize += estimated;
                                processed++;

                                try
                                {
                                    var pct = (int)((processed * 100L) / Math.Max(1, totalPages));
                                    pct = Math.Max(0, Math.Min(100, pct));
                                    if (progress != null) progress(pct, file);
                                }
                                catch { }

                                // If single page alone already exceeds the size limit as an empty doc,
                                // save it alone and continue (to avoid creating an ever-empty file)
                                if (current.PageCount == 1 && currentSize > maxBytes)
                                {
                                    var outPath = Path.Combine(finalOutFolder, string.Format("{0}_{1}.pdf", outputPrefix, partIndex++));
                                    if (!overwrite)
                                    {
                                        outPath = GetUniqueFilePath(outPath);
                                    }
                                    using (var fs = File.Create(outPath))
                                    {
                                        current.Save(fs, false);
                                    }
                                    created.Add(outPath);
                                    current.Dispose();
                                    current = null;
                                    currentSize = 0;
                                }
                                else if (maxPages > 0 && current != null && current.PageCount >= maxPages)
                                {
                                    // If we've reached the page limit exactly, flush now
                                    var outPath = Path.Combine(finalOutFolder, string.Format("{0}_{1}.pdf", outputPrefix, partIndex++));
                                    if (!overwrite)
                                    {
                                        outPath = GetUniqueFilePath(outPath);
                                    }
                                    using (var fs = File.Create(outPath))
                                    {
                                        current.Save(fs, false);
                                    }
                                    created.Add(outPath);
                                    current.Dispose();
                                    current = null;
                                    currentSize = 0;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If a file fails, the pages it already added stay in the current part and
                        // are also counted again below, so progress can overshoot. It is clamped
                        // to 100.
                        Console.WriteLine("Warning: failed to process page file '" + file + "': " + ex.Message);
                        // Advance progress by the pages this file was counted with
                        var pagesInFile = pageCountMap.ContainsKey(file) ? pageCountMap[file] : 0;
                        for (var skipped = 0; skipped < pagesInFile; skipped++)
                        {
                            processed++;
                            try
                            {
                                var pct = (int)((processed * 100L) / Math.Max(1, totalPages));
                                pct = Math.Max(0, Math.Min(100, pct));
                                if (progress != null) progress(pct, file);
                            }
                            catch { }
                        }
                    }
                }

                // Flush remaining
                if (current != null && current.PageCount > 0)
                {
                    var outPath = Path.Combine(finalOutFolder, string.Format("{0}_{1}.pdf", outputPrefix, partIndex++));
                    if (!overwrite)
                    {
                        outPath = GetUniqueFilePath(outPath);
                    }
                    using (var fs = File.Create(outPath))
                    {
                        current.Save(fs, false);
                    }
                    created.Add(outPath);
                }
                // Final callback to ensure completion reported
                try
                {
                    // A null path signals the end, matching the empty path the flattener reports
                    // when it finishes.
                    if (progress != null) progress(100, null);
                }
                catch { }

                return created;
            }
            finally
            {
                // Releases a document that is only partly filled if an exception escapes during a
                // save.
                current?.Dispose();
            }
        }

        private static string GetOutputPath(string folder, string prefix, int index, bool overwrite)
        {
            var outPath = Path.Combine(folder, string.Format("{0}_{1}.pdf", prefix, index));
            if (overwrite)
            {
                return outPath;
            }

            return GetUniqueFilePath(outPath);
        }

        /// <summary>
        /// Returns the path unchanged if it is free. Otherwise it tries "name (1).pdf", "name
        /// (2).pdf" and so on until one does not exist. The check and the later create are separate
        /// steps, so the name is not reserved.
        /// </summary>
        private static string GetUniqueFilePath(string path)
        {
            if (!File.Exists(path))
            {
                return path;
            }

            var dir = Path.GetDirectoryName(path) ?? Directory.GetCurrentDirectory();
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);

            for (var i = 1; i < int.MaxValue; i++)
            {
                var candidate = Path.Combine(dir, string.Format("{0} ({1}){2}", name, i, ext));
                if (!File.Exists(candidate))
                {
                    return candidate;
                }
            }

            throw new IOException("Unable to generate a unique file name for " + path);
        }
    }
}
