/*
 * Compresses each page_{n}.pdf directly inside a folder by running a bundled Ghostscript console
 * executable on one file at a time and swapping the result over the original.
 * CompressPagesInFolder drives the loop. After every page, whether it succeeded or failed, it
 * records the highest finished page number in a small JSON state file through SaveState, and
 * LoadState reads that back so a later call skips pages already handled. The static PauseRequested
 * and CancelRequested flags are shared with the caller's thread and are read only between pages,
 * so a request takes effect after the running Ghostscript process ends. The loop never clears them
 * itself, so ResetRequests must run before a new call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// CAUTION: This compressor executes Ghostscript processes multiple times and primarily targets image QUALITY. It is not optimized for compression size or speed.
    /// Finds page_{n}.pdf files in a folder and compress them using Ghostscript. Compressed bytes are written per file using File.Replace for atomic and efficient replacement.
    /// Progress is reported after each page in the range [0,100]. Supports resume and cancellation.
    /// </summary>
    internal static class PdfCompressor
    {
        // Request flags — set by UI to request pause/cancel; polled by worker loop.
        public static volatile bool PauseRequested = false;
        /// <summary>
        /// Because the field is volatile, each read in the worker loop sees the latest value
        /// written from another thread without locking. Cancel is checked before a page starts and
        /// again after it finishes, while pause is checked only after a page finishes.
        /// </summary>
        public static volatile bool CancelRequested = false;

        /// <summary>Reset request flags (call before starting a new operation).</summary>
        public static void ResetRequests()
        {
            // A true left over from an earlier run would make the next call stop at its first
            // check, before any new work is done.
            PauseRequested = false;
            CancelRequested = false;
        }

        // Resume state support: a small JSON file inside `folder` records progress.
        private const string StateFileName = "compress.state.json";

        private static string GetStatePath(string folder)
        {
            // The state file sits beside the pages, so each folder keeps its own resume point.
            return Path.Combine(folder, StateFileName);
        }

        /// <summary>
        /// The JSON is built by concatenation, and its values are only ints and a bool, so nothing
        /// needs escaping. A failure is only logged and the run continues, so a later resume may
        /// start from an older saved point.
        /// </summary>
        private static void SaveState(string folder, int lastProcessedIndex, int totalPages, bool isCompleted)
        {
            try
            {
                var json = "{" +
                    $"\"lastProcessedPageIndex\":{lastProcessedIndex}," +
                    $"\"totalPages\":{totalPages}," +
                    "\"isCompleted\":" + (isCompleted ? "true" : "false") + "}";
                var path = GetStatePath(folder);
                var tmp = path + ".tmp";
                // Writing to a .tmp file first means a failure during the write leaves the
                // previous state file as it was.
                File.WriteAllText(tmp, json);
                try
                {
                    // File.Move throws if the destination already exists, so the old state is
                    // removed first. If that delete fails, the failure surfaces as a Move
                    // exception, which the outer catch logs.
                    if (File.Exists(path)) File.Delete(path);
                }
                catch { }
                File.Move(tmp, path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning: unable to write compress state: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns (lastProcessedIndex, totalPages, isCompleted) using plain text search rather
        /// than a JSON parser. A missing file or an outer read error gives (-1, 0, false). A key
        /// that cannot be found keeps its initial 0 or false value.
        /// </summary>
        private static (int lastProcessedIndex, int totalPages, bool isCompleted) LoadState(string folder)
        {
            try
            {
                var path = GetStatePath(folder);
                // -1 lies below every page number, so a first run includes page_0.
                if (!File.Exists(path)) return (-1, 0, false);
                var text = File.ReadAllText(path);
                int last = 0, total = 0; bool completed = false;
                try
                {
                    var idxKey = "\"lastProcessedPageIndex\":";
                    var tKey = "\"totalPages\":";
                    var cKey = "\"isCompleted\":";
                    int pos = text.IndexOf(idxKey, StringComparison.OrdinalIgnoreCase);
                    if (pos >= 0)
                    {
                        pos += idxKey.Length;
                        // A value ends at the next comma, brace or space; if none follows, the
                        // rest of the text is taken. For example, in
                        // {"lastProcessedPageIndex":7,"totalPages":12,...} the first value is "7".
                        var endPos = text.IndexOfAny(new char[] { ',', '}', ' ' }, pos);
                        var v = text.Substring(pos, endPos > pos ? endPos - pos : text.Length - pos).Trim().TrimEnd(',');
                        // When the text is not an integer, TryParse sets last to 0.
                        int.TryParse(v, out last);
                    }
                    pos = text.IndexOf(tKey, StringComparison.OrdinalIgnoreCase);
                    if (pos >= 0)
                    {
                        pos += tKey.Length;
                        var endPos = text.IndexOfAny(new char[] { ',', '}', ' ' }, pos);
                        var v = text.Substring(pos, endPos > pos ? endPos - pos : text.Length - pos).Trim().TrimEnd(',');
                        int.TryParse(v, out total);
                    }
                    pos = text.IndexOf(cKey, StringComparison.OrdinalIgnoreCase);
                    if (pos >= 0)
                    {
                        pos += cKey.Length;
                        var endPos = text.IndexOfAny(new char[] { ',', '}', ' ' }, pos);
                        var v = text.Substring(pos, endPos > pos ? endPos - pos : text.Length - pos).Trim().TrimEnd(',');
                        // Any value other than a case-insensitive "true" counts as not completed.
                        completed = v.Equals("true", StringComparison.OrdinalIgnoreCase);
                    }
                }
                catch { }
                return (last, total, completed);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning: unable to read compress state: " + ex.Message);
                return (-1, 0, false);
            }
        }

        /// <summary>
        /// Compresses all page_{n}.pdf files in the specified folder using Ghostscript.
        /// </summary>
        /// <param name="folder">Folder containing page_{n}.pdf files.</param>
        /// <param name="progressCallback">Optional callback invoked as (percent:int [0..100], currentFilePath:string).</param>
        /// <param name="dpi">Target DPI for images (color, gray and mono use same value). Default 150.</param>
        /// <param name="jpegQuality">JPEG quality 1-100 (passed to Ghostscript as -dJPEGQ). Default 85.</param>
        /// <returns>CompressResult indicating Completed, Cancelled or Paused.</returns>
        public static CompressResult CompressPagesInFolder(string folder, Action<int, string> progressCallback = null, int dpi = 150, int jpegQuality = 85, string colorMode = "No Change")
        {
            if (string.IsNullOrWhiteSpace(folder)) throw new ArgumentException("folder must be provided.", nameof(folder));
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException(folder);

            // Ghostscript is looked for only in a ghostscript subfolder of the application's
            // startup directory. When it is absent, the method reports 0% and returns Cancelled
            // without touching any file or state.
            var gsExe = Path.Combine(Application.StartupPath, "ghostscript", "gswin64c.exe");
            if (!File.Exists(gsExe))
            {
                Console.WriteLine("Ghostscript executable not found at: " + gsExe);
                progressCallback?.Invoke(0, string.Empty);
                return CompressResult.Cancelled;
            }

            // Only names such as page_3.pdf or PAGE_12.PDF match. The captured digits become the
            // sort and resume key, so page_10 sorts after page_9 by number rather than by text.
            var re = new Regex(@"^page_(\d+)\.pdf$", RegexOptions.IgnoreCase);

            var files = Directory.GetFiles(folder, "*.pdf", SearchOption.TopDirectoryOnly)
                .Select(p => new { Path = p, Name = Path.GetFileName(p) })
                .Where(x => re.IsMatch(x.Name))
                .Select(x => new { x.Path, Index = int.Parse(re.Match(x.Name).Groups[1].Value) })
                .OrderBy(x => x.Index)
                .ToList();

            // A folder with no matching pages counts as done: the caller gets 100% and Completed,
            // and no state file is written.
            var total = files.Count;
            if (total == 0)
            {
                progressCallback?.Invoke(100, string.Empty);
                return CompressResult.Completed;
            }

            // Load resume state (if any)
            var state = LoadState(folder);
            var lastProcessedIndex = state.lastProcessedIndex;

            // If already completed, nothing to do
            if (state.isCompleted)
            {
                // The completed state is deleted without compressing anything. A following call
                // then finds no state and starts over from the first page.
                try { var p = GetStatePath(folder); if (File.Exists(p)) File.Delete(p); } catch { }
                progressCallback?.Invoke(100, string.Empty);
                return CompressResult.Completed;
            }

            // Build list of files to process (those after lastProcessedIndex)
            var toProcess = files.Where(e => e.Index > lastProcessedIndex).ToList();
            // Every page numbered at or below the saved index has been handled. Marking the run
            // complete and then deleting the state leaves the folder ready for a fresh run.
            if (toProcess.Count == 0)
            {
                // nothing to do
                SaveState(folder, lastProcessedIndex, total, true);
                try { var p = GetStatePath(folder); if (File.Exists(p)) File.Delete(p); } catch { }
                progressCallback?.Invoke(100, string.Empty);
                return CompressResult.Completed;
            }

            // Build index -> position map for consistent progress reporting (1-based position among total files)
            var posMap = new Dictionary<int, int>(total);
            // Maps each page number to its 1-based rank in sorted order, so progress counts files
            // rather than page numbers. For example, pages 0, 2 and 5 map to {0:1, 2:2, 5:3}.
            // Resuming after page 2 starts pagesCompleted at 2, and finishing page 5 reports
            // 3*100/3 = 100%.
            for (int k = 0; k < files.Count; k++) posMap[files[k].Index] = k + 1;
            // compute pagesCompleted based on position of lastProcessedIndex when available
            int pagesCompleted;
            // A saved index of -1, or one that names a page no longer in the folder, gives a
            // starting count of 0.
            if (lastProcessedIndex >= 0 && posMap.TryGetValue(lastProcessedIndex, out var posLast))
            {
                pagesCompleted = posLast;
            }
            else
            {
                pagesCompleted = 0;
            }

            // grayscale flag
            // colorMode: possible values: "No Change", "Convert to Grayscale", "Convert to Monochrome"
            bool gray = string.Equals(colorMode, "Convert to Grayscale", StringComparison.OrdinalIgnoreCase);
            bool mono = string.Equals(colorMode, "Convert to Monochrome", StringComparison.OrdinalIgnoreCase);

            foreach (var entry in toProcess)
            {
                var originalPath = entry.Path;
                try
                {
                    if (CancelRequested)
                    {
                        // User requested cancel — persist progress and stop
                        SaveState(folder, lastProcessedIndex, total, false);
                        // This cancel happens before the page is touched, so lastProcessedIndex
                        // still names the previous page and this page runs again on resume. The
                        // long cast keeps pagesCompleted*100 from overflowing int.
                        var percentCancel = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                        progressCallback?.Invoke(Math.Max(0, Math.Min(100, percentCancel)), originalPath);
                        return CompressResult.Cancelled;
                    }

                    // The output gets a random GUID name in the same folder, so it cannot match
                    // the page_ pattern. Being on the same volume, it can be swapped in by Replace
                    // or Move.
                    var tempOut = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".pdf");

                    // Build Ghostscript arguments
                    var args = new List<string>
                    {
                        "-sDEVICE=pdfwrite",
                        "-dCompatibilityLevel=1.4",
                        "-dNOPAUSE",
                        "-dBATCH",
                        $"-dColorImageResolution={dpi}",
                        $"-dGrayImageResolution={dpi}",
                        $"-dMonoImageResolution={dpi}",
                        "-dDownsampleColorImages=true",
                        "-dDownsampleGrayImages=true",
                        "-dDownsampleMonoImages=true",
                        $"-dJPEGQ={Math.Max(1, Math.Min(100, jpegQuality))}"
                    };
                    // Apply colorMode for this file
                    if (gray)
                    {
                        args.Add("-sColorConversionStrategy=Gray");
                        args.Add("-dProcessColorModel=/DeviceGray");
                    }
                    else if (mono)
                    {
                        // Monochrome uses the same gray conversion settings
                        args.Add("-sColorConversionStrategy=Gray");
                        args.Add("-dProcessColorModel=/DeviceGray");
                    }
                    // Paths are wrapped in double quotes because all arguments are joined into one
                    // command-line string and folder names may contain spaces. The input file is
                    // added last, after every option.
                    args.Add("-sOutputFile=\"" + tempOut + "\"");
                    args.Add("\"" + originalPath + "\"");

                    var argsString = string.Join(" ", args);

                    var psi = new ProcessStartInfo
                    {
                        FileName = gsExe,
                        Arguments = argsString,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    int exitCode = -1;
                    string stderr = null;
                    try
                    {
                        using (var p = Process.Start(psi))
                        {
                            if (p != null)
                            {
                                // Lower priority to avoid starving UI
                                try { p.PriorityClass = ProcessPriorityClass.BelowNormal; } catch { }
                                // Stdout is drained in the background and stderr is read to the
                                // end before WaitForExit, so neither full pipe can block the child
                                // while this thread waits on it.
                                p.BeginOutputReadLine();
                                stderr = p.StandardError.ReadToEnd();
                                p.WaitForExit();
                                exitCode = p.ExitCode;
                            }
                            else
                            {
                                throw new InvalidOperationException("Failed to start Ghostscript process.");
                            }
                        }
                    }
                    catch (Exception exProc)
                    {
                        // A launch failure is counted like a finished page: the counter and the
                        // saved index both advance. The original stays uncompressed, and a resume
                        // will not try it again.
                        Console.WriteLine("Ghostscript failed to start for '" + originalPath + "': " + exProc.Message);
                        pagesCompleted++;
                        lastProcessedIndex = entry.Index; // skip
                        SaveState(folder, lastProcessedIndex, total, false);
                        var percentEarly = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                        progressCallback?.Invoke(Math.Min(100, Math.Max(0, percentEarly)), originalPath);
                        continue;
                    }

                    // A zero exit code alone is not enough; the output file must also exist. On
                    // failure the original is left untouched and any partial output is deleted.
                    if (exitCode != 0 || !File.Exists(tempOut))
                    {
                        Console.WriteLine($"Ghostscript returned exit code {exitCode} for '{originalPath}'. Stderr: {stderr}");
                        pagesCompleted++;
                        lastProcessedIndex = entry.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var percentEarly = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                        progressCallback?.Invoke(Math.Min(100, Math.Max(0, percentEarly)), originalPath);
                        try { if (File.Exists(tempOut)) File.Delete(tempOut); } catch { }
                        continue;
                    }

                    // Atomic replace: if supported by OS use File.Replace, otherwise fall back to Move + Delete.
                    try
                    {
                        try
                        {
                            // Passing null as the backup path means no backup copy of the original
                            // is kept. Both files exist at this point, as File.Replace requires.
                            File.Replace(tempOut, originalPath, null);
                        }
                        catch (Exception exRep) when (exRep is PlatformNotSupportedException || exRep is IOException || exRep is UnauthorizedAccessException)
                        {
                            // Fallback: delete original and move temp file into place.
                            try
                            {
                                if (File.Exists(originalPath)) File.Delete(originalPath);
                            }
                            catch { }
                            File.Move(tempOut, originalPath);
                        }
                    }
                    catch (Exception exReplace)
                    {
                        // When the fallback also fails, the temporary file is removed so
                        // GUID-named PDFs do not pile up in the folder, and the page is still
                        // counted as done.
                        Console.WriteLine("Failed to replace original with compressed PDF for '" + originalPath + "': " + exReplace.Message);
                        try { if (File.Exists(tempOut)) File.Delete(tempOut); } catch { }
                        pagesCompleted++;
                        lastProcessedIndex = entry.Index;
                        SaveState(folder, lastProcessedIndex, total, false);
                        var percentEarly2 = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                        progressCallback?.Invoke(Math.Min(100, Math.Max(0, percentEarly2)), originalPath);
                        continue;
                    }

                    // success
                    pagesCompleted++;
                    lastProcessedIndex = entry.Index;
                    // State is saved after every page, so if the whole process stops, only the
                    // page in progress is lost from the record.
                    SaveState(folder, lastProcessedIndex, total, false);
                    // Integer division truncates. With 7 pages, finishing the 3rd gives 3*100/7 =
                    // 42, and exactly 100 is reached only on the last page.
                    var percent = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                    percent = Math.Min(100, Math.Max(0, percent));
                    progressCallback?.Invoke(percent, originalPath);

                    // Check cancellation or pause
                    if (CancelRequested)
                    {
                        // Pause and cancel differ only in the returned value. Both leave the state
                        // file in place, so the next call resumes after this page; progress was
                        // already reported above.
                        SaveState(folder, lastProcessedIndex, total, false);
                        return CompressResult.Cancelled;
                    }
                    if (PauseRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return CompressResult.Paused;
                    }
                    continue;
                }
                catch (Exception exFile)
                {
                    // An unexpected exception anywhere in this page's work is logged and counted
                    // like a failed page. Pause and cancel are still honoured afterwards.
                    Console.WriteLine("Warning: compress failed for '" + originalPath + "': " + exFile.Message);
                    pagesCompleted++;
                    lastProcessedIndex = entry.Index;
                    SaveState(folder, lastProcessedIndex, total, false);
                    var percentFileErr = unchecked((int)((long)pagesCompleted * 100 / Math.Max(1, total)));
                    progressCallback?.Invoke(Math.Min(100, Math.Max(0, percentFileErr)), originalPath);
                    if (CancelRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return CompressResult.Cancelled;
                    }
                    if (PauseRequested)
                    {
                        SaveState(folder, lastProcessedIndex, total, false);
                        return CompressResult.Paused;
                    }
                    continue;
                }
                finally
                {
                    try
                    {
                        // force GC to release file handles
                        GC.Collect();
                        // This blocks until the finalizers queued by that collection have run. It
                        // happens after every page, including pages that failed and iterations
                        // that return early.
                        GC.WaitForPendingFinalizers();
                    }
                    catch { }
                }
            }

            // Mark as completed in state
            SaveState(folder, lastProcessedIndex, total, true);
            // Completion is saved before the state file is deleted. If the delete fails, the next
            // call sees isCompleted, returns at once and deletes the file then.
            try { var p = GetStatePath(folder); if (File.Exists(p)) File.Delete(p); } catch { }

            // The final report passes an empty path because no single file is current once the
            // loop has ended.
            progressCallback?.Invoke(100, string.Empty);
            return CompressResult.Completed;
        }
    }
}
