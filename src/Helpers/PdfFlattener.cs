using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using PdfiumViewer;

namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// Static helper that turns text-bearing page_N.pdf files into image-only pages, one file at a
    /// time, with resume support through a state file kept in the same folder.
    /// </summary>
    internal static class PdfFlattener
    {
        // When true, flattening should pause at the next convenient point.
        public static volatile bool PauseRequested = false;
        // When true, flattening should stop and raise a cancellation.
        public static volatile bool CancelRequested = false;

        /// <summary>
        /// The state file lives inside the processed folder, so each folder resumes independently
        /// of any other.
        /// </summary>
        private const string StateFileName = "flatten.state.json";

        /// <summary>
        /// Call this before starting a new run; both flags are static and stay set after a Paused
        /// or Cancelled return until cleared.
        /// </summary>
        public static void ResetRequests()
        {
            PauseRequested = false;
            CancelRequested = false;
        }

        private static string GetStatePath(string folder)
        {
            return Path.Combine(folder, StateFileName);
        }

        /// <summary>
        /// Writes the resume point as a small JSON object. Failures are only logged, so a run
        /// continues even when it can't persist progress; the next run then restarts from the last
        /// state that was written.
        /// </summary>
        private static void SaveState(string folder, int lastProcessedIndex, int totalPages, bool isCompleted)
        {
            try
            {
                string json = "{" +
                    $"\"lastProcessedPageIndex\":{lastProcessedIndex}," +
                    $"\"totalPages\":{totalPages}," +
                    $"\"isCompleted\":{(isCompleted ? "true" : "false")}" +
                    "}";

                // Write to temp file first and move atomically where possible
                string tmp = GetStatePath(folder) + ".tmp";
                // The full text goes to a .tmp file first, so a crash mid-write leaves the
                // previous state file intact rather than a truncated one.
                File.WriteAllText(tmp, json);
                try
                {
                    if (File.Exists(GetStatePath(folder)))
                    {
                        // File.Move on .NET Framework throws if the destination exists, so the old
                        // state must be removed first. If the delete fails, the Move below throws
                        // and the outer catch logs it.
                        File.Delete(GetStatePath(folder));
                    }
                }
                catch { }
                File.Move(tmp, GetStatePath(folder));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning: unable to write flatten state: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns (-1, 0, false) when the file is missing or unreadable, which means "start from
        /// the beginning": -1 lies below every page number, page_0 included. Any field that fails
        /// to parse stays at its default of 0 or false.
        /// </summary>
        private static (int LastProcessedIndex, int TotalPages, bool IsCompleted) LoadState(string folder)
        {
            try
            {
                string state = GetStatePath(folder);
                if (!File.Exists(state)) return (-1, 0, false);
                string txt = File.ReadAllText(state);
                // Very small manual parse to avoid extra JSON dependency in .NET Framework
                int lastIndex = 0;
                int total = 0;
                bool completed = false;
                try
                {
                    string key = "\"lastProcessedPageIndex\":";
                    int idx = txt.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                    {
                        idx += key.Length;
                        // The value ends at the first comma, closing brace or space after the key.
                        // For "lastProcessedPageIndex":42,... this gives "42".
                        int end = txt.IndexOfAny(new char[] { ',', '}', ' ' }, idx);
                        string num = txt.Substring(idx, (end > idx ? end - idx : txt.Length - idx)).Trim().TrimEnd(',');
                        int.TryParse(num, out lastIndex);
                    }
                    key = "\"totalPages\":";
                    idx = txt.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                    {
                        idx += key.Length;
                        int end = txt.IndexOfAny(new char[] { ',', '}', ' ' }, idx);
                        string num = txt.Substring(idx, (end > idx ? end - idx : txt.Length - idx)).Trim().TrimEnd(',');
                        int.TryParse(num, out total);
                    }
                    key = "\"isCompleted\":";
                    idx = txt.IndexOf(key, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0)
                    {
                        idx += key.Length;
                        int end = txt.IndexOfAny(new char[] { ',', '}', ' ' }, idx);
                        string s = txt.Substring(idx, (end > idx ? end - idx : txt.Length - idx)).Trim().TrimEnd(',');
                        // Only the literal true counts as completed; any other value reads as not
                        // completed.
                        completed = s.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch { }
                return (lastIndex, total, completed);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning: unable to read flatten state: " + ex.Message);
                return (-1, 0, false);
            }
        }

        /// <summary>
        /// Flatten the page_*.pdf files in the specified folder. A page with
        /// extractable plain text is rendered to an image and rebuilt into a new
        /// single-page PDF; pages without text or already flattened are skipped.
        ///
        /// The function emits progress updates via the optional callback in the
        /// form callback(percentComplete, currentFilePath).
        ///
        /// Returns FlattenResult indicating Completed, Paused or Cancelled.
        /// </summary>
        public static FlattenResult FlattenPagesInFolder(
            string folder,
            Action<int, string> progressCallback = null,
            int dpi = 150)
        {
            // Parameters are validated before any file is touched, so a bad folder never creates
            // or alters a state file.
            if (string.IsNullOrWhiteSpace(folder)) throw new ArgumentException("folder must be provided.", nameof(folder));
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);

            // Pattern for expected files
            var pattern = @"^page_(\d+)\.pdf$";
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            // Only names of the form page_<digits>.pdf are taken, ordered by their numeric index,
            // so page_10 comes after page_9. The temporary GUID-named outputs never match the
            // pattern, and int.Parse throws if the digit run overflows Int32.
            var files = Directory.GetFiles(folder, "*.pdf", SearchOption.TopDirectoryOnly)
                .Select(p => new { Path = p, Name = Path.GetFileName(p) })
                .Where(x => regex.IsMatch(x.Name))
                .Select(x => new { Path = x.Path, Index = int.Parse(regex.Match(x.Name).Groups[1].Value) })
                .OrderBy(x => x.Index)
                .ToList();

            var total = files.Count;
            if (total == 0)
            {
                if (progressCallback != null) progressCallback(100, string.Empty);
                return FlattenResult.Completed;
            }

            // Load existing state for resume support
            var state = LoadState(folder);
            var lastProcessedIndex = state.LastProcessedIndex;

            // A completed state means an earlier run finished but could not delete the state file.
            // The state file is removed and no page is reopened.
            if (state.IsCompleted)
            {
                // everything already processed according to state file, don't process anything
                // but we can clean up the state file since it's no longer needed
                try
                {
                    var sp2 = GetStatePath(folder);
                    if (File.Exists(sp2)) File.Delete(sp2);
                }
                catch { }

                if (progressCallback != null) progressCallback(100, string.Empty);
                return FlattenResult.Completed;
            }

            // compute pending files (those with index > lastProcessedIndex)
            var pending = files.Where(x => x.Index > lastProcessedIndex).ToList();

            // if no pending files, mark completed and cleanup
            if (!pending.Any())
            {
                // The state is marked completed before it is deleted, so a failed delete still
                // leaves a state that short-circuits the next run.
                SaveState(folder, lastProcessedIndex, total, true);
                try
                {
                    var sp = GetStatePath(folder);
                    if (File.Exists(sp)) File.Delete(sp);
                }
                catch { }
                if (progressCallback != null) progressCallback(100, string.Empty);
                return FlattenResult.Completed;
            }

            // Map index -> ordinal for progress reporting
            var indexToOrdinal = new Dictionary<int, int>(total);
            for (int i = 0; i < files.Count; i++)
            {
                indexToOrdinal[files[i].Index] = i + 1;
            }

            // start count from ordinal of last processed (if any)
            var processed = 0;
            // Progress restarts from the position of the last processed file. Example: if 40 files
            // exist and index 12 is the 12th, a resumed run starts at 12/40, which is 30%.
            if (lastProcessedIndex >= 0 && indexToOrdinal.TryGetValue(lastProcessedIndex, out var lastOrdinal))
            {
                processed = lastOrdinal;
            }
            else processed = 0;

            foreach (var file in pending)
            {
                var path = file.Path;
                try
                {
                    // Check responsive user requests before starting a file
                    if (CancelRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        var pct2 = (int)((processed * 100L) / Math.Max(1, total));
                        if (progressCallback != null) progressCallback(Math.Max(0, Math.Min(100, pct2)), path);
                        return FlattenResult.Cancelled;
                    }

                    // First: check incremental metadata in PdfSharp to avoid expensive
                    // work on files we've previously flattened.
                    bool skip = false;
                    try
                    {
                        // A page stamped /FlattenedBy by an earlier run is skipped, which stops an
                        // already rasterized page from being rendered again. If reading the stamp
                        // fails, the file is treated as unstamped.
                        using (var doc = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                        {
                            if (doc?.Info?.Elements != null)
                            {
                                if (doc.Info.Elements.ContainsKey("/FlattenedBy"))
                                {
                                    var val = doc.Info.Elements["/FlattenedBy"];
                                    if (val != null && val.ToString().IndexOf("ExtractGARLALIO", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        skip = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warning: unable to read metadata for '" + path + "': " + ex.Message);
                    }

                        // Determine whether page appears to have extractable text
                        bool shouldFlatten = true;
                    // A page with no extractable text, or only whitespace, gains nothing from
                    // rasterizing and is left as it is. If text extraction fails, the page is
                    // flattened anyway.
                    try
                    {
                        using (var doc = PdfiumViewer.PdfDocument.Load(path))
                        {
                            // Try to get the page text
                            string pageText = null;
                            try { pageText = doc.GetPdfText(0); } catch { pageText = null; }
                            // GetPdfText gives an empty string, never null, for a page without
                            // text, so null here means extraction failed.
                            if (pageText != null && string.IsNullOrWhiteSpace(pageText))
                            {
                                shouldFlatten = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warning: text extraction failed for '" + path + "': " + ex.Message);
                        shouldFlatten = true;
                    }

                    // Skipped pages still advance the resume index, so a resumed run does not
                    // check them again.
                    if (!shouldFlatten || skip)
                    {
                        processed++;
                        lastProcessedIndex = file.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var pctSkip = (int)((processed * 100L) / Math.Max(1, total));
                        pctSkip = Math.Min(100, Math.Max(0, pctSkip));
                        if (progressCallback != null) progressCallback(pctSkip, path);
                        if (CancelRequested)
                        {
                            SaveState(folder, lastProcessedIndex, total, false);
                            return FlattenResult.Cancelled;
                        }
                        if (PauseRequested)
                        {
                            SaveState(folder, lastProcessedIndex, total, false);
                            return FlattenResult.Paused;
                        }
                        // Continue to next pending file
                        continue;
                    }

                    // Render page to image and rebuild single-page PDF
                    var tempOut = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".pdf");
                    var success = false;
                    try
                    {
                        using (var pdfium = PdfiumViewer.PdfDocument.Load(path))
                        {
                            var pageSize = pdfium.PageSizes[0]; // points (1/72 inch)
                            // Compute target pixel dimensions from dpi
                            var width = Math.Max(1, (int)Math.Ceiling(pageSize.Width * dpi / 72.0));
                            var height = Math.Max(1, (int)Math.Ceiling(pageSize.Height * dpi / 72.0));

                            using (var image = pdfium.Render(0, width, height, dpi, dpi, PdfRenderFlags.Annotations))
                            {
                                // Build output PDF with PdfSharp
                                using (var outDoc = new PdfSharp.Pdf.PdfDocument())
                                {
                                    var outPage = outDoc.AddPage();
                                    // The output page keeps the original size in points. Only the
                                    // content changes to a bitmap, so the printed size stays the
                                    // same.
                                    outPage.Width = XUnit.FromPoint(pageSize.Width);
                                    outPage.Height = XUnit.FromPoint(pageSize.Height);

                                    using (var gfx = XGraphics.FromPdfPage(outPage))
                                    {
                                        // Save image to memory and draw
                                        using (var ms = new MemoryStream())
                                        {
                                            image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                            ms.Position = 0;
                                            using (var xImg = XImage.FromStream(ms))
                                            {
                                                gfx.DrawImage(xImg, 0, 0, outPage.Width.Point, outPage.Height.Point);
                                            }
                                        }
                                    }

                                    // mark output with metadata so it's skipped on next runs
                                    try
                                    {
                                        // This stamp is what the metadata check above looks for
                                        // when deciding to skip a page on later runs.
                                        outDoc.Info.Elements["/FlattenedBy"] = new PdfString("ExtractGARLALIO");
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Warning: unable to set metadata for '" + path + "': " + ex.Message);
                                    }

                                    outDoc.Save(tempOut);
                                    success = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warning: render/rebuild failed for '" + path + "': " + ex.Message);
                        // Cleanup temp out if partially created
                        try { if (File.Exists(tempOut)) File.Delete(tempOut); } catch { }
                        // A page that fails to render is still recorded as processed, so a failing
                        // file doesn't block a resume. It stays unflattened and is not retried.
                        processed++;
                        lastProcessedIndex = file.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var pctFail = (int)((processed * 100L) / Math.Max(1, total));
                        if (progressCallback != null) progressCallback(Math.Min(100, Math.Max(0, pctFail)), path);
                        if (CancelRequested)
                        {
                            SaveState(folder, lastProcessedIndex, total, false);
                            return FlattenResult.Cancelled;
                        }
                        if (PauseRequested)
                        {
                            SaveState(folder, lastProcessedIndex, total, false);
                            return FlattenResult.Paused;
                        }
                        continue;
                    }

                    if (!success)
                    {
                        processed++;
                        lastProcessedIndex = file.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var pctp = (int)((processed * 100L) / Math.Max(1, total));
                        if (progressCallback != null) progressCallback(Math.Min(100, Math.Max(0, pctp)), path);
                        continue;
                    }

                    // Replace original with flattened output.
                    // If File.Replace is not possible, fall back to Move to
                    // overwrite the destination: delete the destination if present
                    // and then move the temp file into place.
                    try
                    {
                        // The original file is replaced only after the temp output was fully
                        // saved. If anything fails before this point, the source page is left
                        // untouched.
                        try
                        {
                            // Attempt atomic replace where supported
                            File.Replace(tempOut, path, null);
                        }
                        catch (Exception repEx) when (repEx is PlatformNotSupportedException || repEx is IOException || repEx is UnauthorizedAccessException)
                        {
                            // Fallback: delete target if it exists, then move temp into place
                            try
                            {
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                            }
                            catch
                            {
                                // If deletion fails, we'll still attempt the move below which
                                // may fail; outer catch handles cleanup and progress update.
                            }

                            // If the delete above failed, this Move throws and the outer catch
                            // removes the temp file.
                            File.Move(tempOut, path);
                        }
                    }
                    catch (Exception repEx)
                    {
                        // Final fallback: report and cleanup temp so UI doesn't stick
                        Console.WriteLine("Failed to replace original with flattened PDF for '" + path + "': " + repEx.Message);
                        try { if (File.Exists(tempOut)) File.Delete(tempOut); } catch { }
                        processed++;
                        lastProcessedIndex = file.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var pctf = (int)((processed * 100L) / Math.Max(1, total));
                        if (progressCallback != null) progressCallback(Math.Min(100, Math.Max(0, pctf)), path);
                        continue;
                    }

                    // update processed and state after successful replace
                    processed++;
                    lastProcessedIndex = file.Index;
                    SaveState(folder, lastProcessedIndex, total, false);
                    var pct = (int)((processed * 100L) / Math.Max(1, total));
                    pct = Math.Min(100, Math.Max(0, pct));
                    if (progressCallback != null) progressCallback(pct, path);

                    // Check cancel/pause after heavy work
                    if (CancelRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return FlattenResult.Cancelled;
                    }
                    if (PauseRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return FlattenResult.Paused;
                    }
                }
                catch (Exception ex)
                {
                    // This catch-all also advances past the file, so one bad page never stops the
                    // rest of the run.
                    Console.WriteLine("Warning: failed to flatten '" + path + "': " + ex.Message);
                    processed++;
                    lastProcessedIndex = file.Index;
                    SaveState(folder, lastProcessedIndex, total, false);
                    var pct = (int)((processed * 100L) / Math.Max(1, total));
                    pct = Math.Min(100, Math.Max(0, pct));
                    if (progressCallback != null) progressCallback(pct, path);
                    if (CancelRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return FlattenResult.Cancelled;
                    }
                    if (PauseRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return FlattenResult.Paused;
                    }
                }
                finally
                {
                    // Encourage the runtime to clean up native resources (PdfiumViewer may hold unmanaged handles)
                    try
                    {
                        // Runs after every file, including ones that were skipped or failed, so
                        // native Pdfium handles are released before the next file is opened or
                        // replaced.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                    catch { }
                }
            }

            // The completed flag is written before the delete for the same reason as above: if the
            // delete fails, the next run exits immediately.
            SaveState(folder, lastProcessedIndex, total, true);
            try
            {
                var sp = GetStatePath(folder);
                if (File.Exists(sp)) File.Delete(sp);
            }
            catch { }
            if (progressCallback != null) progressCallback(100, string.Empty);
            return FlattenResult.Completed;
        }
    }
}
