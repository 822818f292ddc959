/*
 * Drives a folder-based PDF pipeline. The user picks a source folder and a destination, which
 * defaults to a split_pdfs folder inside the source. The form can then split the source PDFs into
 * single-page files (optionally moving duplicates first), flatten or compress the files in the
 * destination, or merge single pages into segments limited by size and page count. Long runs
 * happen off the UI thread, through a BackgroundWorker, Task.Run or a long-running task, and they
 * post UI changes back with BeginInvoke. Pause, resume and cancel are static flags on PdfSplitter,
 * PdfFlattener and PdfCompressor, set by the buttons and read by the running pass. License checks
 * in the constructor and on Load decide which groups are shown or enabled, and they cap the
 * segment size.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExtractGARLALIO.Helpers;

namespace ExtractGARLALIO
{
    /// <summary>
    /// The UI thread and pool threads share state here: _globalPageCounter is written inside the
    /// split Task.Run, while _detectedPdfCount is written only through BeginInvoke and read on the
    /// UI thread before a split starts.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Runs BgWorker_DoWork for the plain copy started by StartExtraction, reporting whole
        /// percentages to BgWorker_ProgressChanged and the copied count to
        /// BgWorker_RunWorkerCompleted.
        /// </summary>
        private BackgroundWorker bgWorker;
        /// <summary>
        /// Filled by UpdateLicenseUIState on Load. btnCreateSegments_Click reads the license again
        /// itself, so it does not depend on this cached value.
        /// </summary>
        private LicenseHelpers.LicenseFeatures _licensedFeatures;
        /// <summary>
        /// Belongs to the newest folder scan; UpdateDetectedLabelAsync cancels the previous source
        /// before creating a new one, so a slow scan of an old path ends silently instead of
        /// overwriting the label.
        /// </summary>
        private CancellationTokenSource _detectCts;
        /// <summary>
        /// PDF count from the last finished scan, reset to zero when the folder is missing or the
        /// scan fails. When it is positive, RunSplitPagesAsync uses it instead of its own file list
        /// as the progress denominator.
        /// </summary>
        private long _detectedPdfCount = 0;
        private ToolTip _copyTip;
        /// <summary>
        /// Next page number handed to PdfSplitter. It is set to 1 before each split session and,
        /// after each file, to the returned end page plus one, so numbering continues across files:
        /// a 3-page file started at 1 returns 3 and the next file starts at 4.
        /// </summary>
        private long _globalPageCounter = 1;
        // The running flatten and compress passes; Resume starts a new pass only once these ended.
        private Task _flattenTask;
        private Task _compressTask;

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The controls below are created, nested into their group boxes and wired to handlers in
        /// InitializeComponent; several handlers guard access to them with try/catch or null
        /// checks.
        /// </summary>
        private GroupBox grpSourceOutput;
        private Label lblSource;
        private TextBox txtSource;
        private Button btnBrowseSource;
        private Label lblDest;
        private TextBox txtDest;
        private Button btnBrowseDest;
        private Label lblDetected;
        private Label lblDestNote;
        private LinkLabel lnkCheckUpdates;
        private GroupBox grpExtractPages;
        private Button btnSplitPages;
        private Label lblExtractDesc;
        private CheckBox chkDeduplication;
        private GroupBox grpFlatten;
        private Button btnFlatten;
        private Label lblFlattenDesc;
        private GroupBox grpCompressOptions;
        /// <summary>
        /// Enabled or disabled by UpdateLicenseUIState according to the license's merge flag;
        /// lblSegmentsDisabled is shown in its place when merging is off.
        /// </summary>
        private GroupBox grpSegments;
        private Label lblSplitFolder;
        private TextBox txtSplitPdfs;
        private Button btnBrowseSplitPdfs;
        private Label lblSplitNote;
        private Label lblFinalSize;
        private Label lblSegmentsDisabled;
        /// <summary>
        /// Its Maximum is lowered to the licensed output size, with a floor of 1, by
        /// UpdateLicenseUIState, and btnCreateSegments_Click clamps the value again before merging.
        /// </summary>
        private NumericUpDown numFinalSizeMb;
        private Label lblMb;
        private Label lblMaxPages;
        private NumericUpDown numMaxPages;
        private Button btnCreateSegments;
        private StatusStrip statusStrip;
        private ToolStripProgressBar toolStripProgressBar;
        private ToolStripStatusLabel toolStripStatusLabel;
        /// <summary>
        /// Each Pause and Resume pair sits at the same location, so the handlers toggle visibility
        /// to swap one for the other rather than moving them.
        /// </summary>
        private Button btnPauseFlatten;
        private Button btnResumeFlatten;
        private Button btnCancelFlatten;
        private Button btnPauseSplit;
        private Button btnResumeSplit;
        private Button btnCancelSplit;
        private GroupBox grpCompressAction;
        private Label lblCompressDesc;
        private Button btnCompress;
        private Button btnPauseCompress;
        private Button btnResumeCompress;
        private Label lblDpi;
        private NumericUpDown numDpi;
        private Label lblImageQuality;
        private Label lblColor;
        private ComboBox cmbColor;
        private Panel pnlTopActions;

        /// <summary>
        /// InitializeComponent must run first, because the icon, handler wiring and license dialog
        /// below all touch controls it creates.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();

            try
            {
                // Looks for the icon in Assets\Branding beside the executable and falls back to
                // the executable's associated icon. Every failure is swallowed, so a missing or
                // broken icon file does not stop the form from opening.
                var brandDir = Path.Combine(Application.StartupPath, "Assets", "Branding");
                var ico = "PDF_GARLALIO_Icon.ico";

                var icoPath = Path.Combine(brandDir, ico);
                if (File.Exists(icoPath)) { try { this.Icon = new System.Drawing.Icon(icoPath); } catch { } }
                if (this.Icon == null)
                {
                    try { var ex = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath); if (ex != null) this.Icon = ex; } catch { }
                }
            }
            catch { }

              // wire source text changed to update detected count
              txtSource.TextChanged += TxtSource_TextChanged;

            // Background worker
            bgWorker = new BackgroundWorker { WorkerReportsProgress = true };
            // The worker raises ProgressChanged and RunWorkerCompleted on the thread that started
            // it, so these two handlers can touch controls directly, while DoWork runs on a pool
            // thread.
            bgWorker.DoWork += BgWorker_DoWork;
            bgWorker.ProgressChanged += BgWorker_ProgressChanged;
            bgWorker.RunWorkerCompleted += BgWorker_RunWorkerCompleted;

            // Created here with the form; nothing shown in this form attaches it to a control.
            _copyTip = new ToolTip();

              // Enforce license activation at startup
              try
              {
                  // LicenseManager.UsageMode is Designtime inside the Visual Studio designer, so
                  // this check keeps the activation dialog from appearing while the form is being
                  // designed.
                  if (System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Runtime)
                  {
                      try
                      {
                          if (!LicenseHelpers.IsActivated())
                          {
                              // Shown modally with this form as owner. Any result other than OK,
                              // including closing the dialog, asks the application to exit instead
                              // of continuing to set up the form.
                              using (var lf = new LicenseForm())
                              {
                                  var res = lf.ShowDialog(this);
                                  if (res != DialogResult.OK)
                                  {
                                      Application.Exit();
                                      return;
                                  }
                              }
                          }
                      }
                      catch { }
                  }
              }
              catch { }
        }

        // Ensure destination exists; if empty, set to source/split_pdfs
        private string EnsureDestinationFolder(string sourceDir, ref string destInput, out bool destWasAuto)
        {
            // Callers pass the textbox text by ref. When it is blank it becomes
            // sourceDir\split_pdfs and destWasAuto tells the caller to write that path back to
            // txtDest, so later reads of txtDest.Text, such as in the Resume handlers, see the
            // same folder. Example: source C:\Docs with an empty box gives C:\Docs\split_pdfs.
            destWasAuto = false;
            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
                throw new DirectoryNotFoundException("Source directory must exist to derive destination.");

            if (string.IsNullOrWhiteSpace(destInput))
            {
                destWasAuto = true;
                // A relative destination is left relative here and resolved against the current
                // directory by GetFullPath below.
                destInput = Path.Combine(sourceDir, "split_pdfs");
            }

            try
            {
                // CreateDirectory does nothing if the folder already exists. The exception is
                // rewrapped so the caller's message box shows the offending path.
                Directory.CreateDirectory(destInput);
            }
            catch (Exception ex)
            {
                throw new IOException($"Failed to create destination folder '{destInput}': {ex.Message}", ex);
            }

            // Trailing separators are trimmed so callers can compare paths consistently; a drive
            // root such as C:\ comes back as C:, which the drive-root guard in btnSplitPages_Click
            // relies on.
            return Path.GetFullPath(destInput).TrimEnd(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
        }

        // Handle source folder selection
        private void btnBrowseSource_Click(object sender, EventArgs e)
        {
            // Setting txtSource.Text fires TxtSource_TextChanged, which starts a fresh PDF scan of
            // the chosen folder.
            using (var dialog = new FolderBrowserDialog { Description = "Select a folder" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtSource.Text = dialog.SelectedPath;
            }
        }

        // Handle destination folder selection
        private void btnBrowseDest_Click(object sender, EventArgs e)
        {
            // No scan or validation happens here; the destination is checked and created only when
            // an action starts.
            using (var dialog = new FolderBrowserDialog { Description = "Select a folder" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtDest.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// An async void event handler: the steps run in order, and the update check is awaited
        /// last, so the Ghostscript warning and license layout are already in place before any
        /// update dialog can appear.
        /// </summary>
        private async void MainForm_Load(object sender, EventArgs e)
        {
            // Allow resizing but enforce minimum sizes
            this.MinimumSize = new System.Drawing.Size(760, 480);
            // An int.MaxValue maximum leaves the window free to grow; only the minimum size
            // restricts it.
            this.MaximumSize = new System.Drawing.Size(int.MaxValue, int.MaxValue);
            
            try
            {
                // The label is shown only for an existing folder. The scan runs fire-and-forget
                // and later replaces the label text from its own BeginInvoke calls.
                lblDetected.Visible = !string.IsNullOrWhiteSpace(txtSource.Text) && Directory.Exists(txtSource.Text);
                if (lblDetected.Visible) _ = UpdateDetectedLabelAsync(txtSource.Text);
            }
            catch { lblDetected.Visible = false; }

            try
            {
                // Compression needs gswin64c.exe in a ghostscript folder beside the executable. If
                // the file is missing, only the Compress button is disabled; flattening and
                // splitting stay available.
                var expectedGs = Path.Combine(Application.StartupPath, "ghostscript", "gswin64c.exe");
                if (!File.Exists(expectedGs))
                {
                    MessageBox.Show("Ghostscript not found. Compression feature unavailable.", "Missing Ghostscript", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    try { btnCompress.Enabled = false; } catch { }
                }
            }
            catch { }

            // Hides or enables groups according to activation and license flags; this must run
            // after InitializeComponent so the controls exist.
            UpdateLicenseUIState();

            // Passing userInitiated false keeps failures and "already up to date" results silent
            // at startup.
            await CheckUpdatesAsync(userInitiated: false);
        }

        /// <summary>
        /// A manual check reports every outcome, including failure and "already up to date", in a
        /// message box.
        /// </summary>
        private async void lnkCheckUpdates_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            await CheckUpdatesAsync(userInitiated: true);
        }

        /// <summary>
        /// After ConfigureAwait(false) the rest of this method may run on a pool thread, so each
        /// dialog below is posted with BeginInvoke instead of being shown directly. Any exception
        /// from the service is turned into a null result.
        /// </summary>
        private async Task CheckUpdatesAsync(bool userInitiated)
        {
            UpdateResult result = null;
            try
            {
                result = await UpdateService.CheckForUpdatesAsync().ConfigureAwait(false);
            }
            catch
            {
                result = null;
            }

            // A null result means the check could not be done; only a user-initiated check tells
            // the user.
            if (result == null)
            {
                if (userInitiated)
                {
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            MessageBox.Show(this, "Unable to check for updates right now. Please try again later.", "Update Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }));
                    }
                    catch { }
                }
                return;
            }

            // Skipping is honoured only for automatic checks of optional updates; a manual check
            // or a mandatory update always reaches the dialog.
            if (result.IsUpdateAvailable)
            {
                // respect skipped preference for non-mandatory updates when auto-checking
                if (!userInitiated && !result.Mandatory && UpdatePreference.ShouldSkipUpdate(result.LatestVersion))
                    return;

                // Mandatory updates always prompt and clear any saved preference
                if (result.Mandatory)
                {
                    // Clearing the saved preference means a mandatory version cannot stay hidden
                    // by an earlier "skip" choice.
                    UpdatePreference.ClearPreference();
                }

                try
                {
                    // UpdateForm is shown modally with the main form as owner and disposed as soon
                    // as it closes.
                    this.BeginInvoke(new Action(() =>
                    {
                        using (var f = new UpdateForm(result))
                        {
                            f.ShowDialog(this);
                        }
                    }));
                }
                catch { }
            }
            else
            {
                // With no update available, only a manual check gets a confirmation box.
                if (userInitiated)
                {
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            MessageBox.Show(this, "You are using the latest version.", "Update Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Each control change sits in its own try so one failure cannot stop the rest. Without
        /// activation, the source, action, flatten and segment groups and the status strip are all
        /// hidden.
        /// </summary>
        private void UpdateLicenseUIState()
        {
            bool activated = false;
            // Any failure while reading activation is treated as not activated.
            try { activated = LicenseHelpers.IsActivated(); } catch { activated = false; }

            try { grpSourceOutput.Visible = activated; } catch { }
            try { pnlTopActions.Visible = activated; } catch { }
            try { grpExtractPages.Visible = activated; } catch { }
            try { grpFlatten.Visible = activated; } catch { }
            try { grpSegments.Visible = activated; } catch { }
            try { statusStrip.Visible = activated; } catch { }

            try
            {
                // License flags decide three things: whether the segment group is usable, the
                // largest segment size allowed, and whether flatten, compress and deduplication
                // are offered.
                _licensedFeatures = LicenseHelpers.GetLicensedFeatures();
                try
                {
                    // With merging off, the group and its button are disabled and the explanation
                    // label is shown; with it on, the group is re-enabled and the size limit
                    // applied.
                    if (_licensedFeatures != null && !_licensedFeatures.MergeEnabled)
                    {
                        try { if (grpSegments != null) grpSegments.Enabled = false; } catch { }
                        try { if (btnCreateSegments != null) btnCreateSegments.Enabled = false; } catch { }
                        try { if (lblSegmentsDisabled != null) lblSegmentsDisabled.Visible = true; } catch { }
                    }
                    else
                    {
                        if (grpSegments != null) { try { grpSegments.Enabled = true; } catch { } }
                        if (numFinalSizeMb != null && _licensedFeatures != null)
                        {
                            // Math.Max keeps the Maximum at 1 or more, matching the control's
                            // Minimum of 1. Example: a licence of 250 MB with the default 400 sets
                            // the Maximum to 250 and the next line lowers the value to 250.
                            numFinalSizeMb.Maximum = (decimal)Math.Max(1, _licensedFeatures.MaxOutputMb);
                            if (numFinalSizeMb.Value > numFinalSizeMb.Maximum) numFinalSizeMb.Value = numFinalSizeMb.Maximum;
                        }
                        try { if (lblSegmentsDisabled != null) lblSegmentsDisabled.Visible = false; } catch { }
                    }
                }
                catch { }

                // The Flatten and Compress groups follow their license flags; the deduplication
                // checkbox is hidden, not just disabled, when dedupe is not licensed.
                try { if (grpFlatten != null) grpFlatten.Enabled = _licensedFeatures.Flatten; } catch { }
                try { if (grpCompressAction != null) grpCompressAction.Enabled = _licensedFeatures.Compress; } catch { }
                try { if (chkDeduplication != null) chkDeduplication.Visible = _licensedFeatures.Dedupe; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Runs on every keystroke. Each call starts a new scan, and UpdateDetectedLabelAsync
        /// cancels the one before, so only the text typed last produces a result.
        /// </summary>
        private void TxtSource_TextChanged(object sender, EventArgs e)
        {
             // The folder is trimmed, so stray spaces around a pasted path do not make the folder
             // look missing.
             var folder = txtSource.Text?.Trim();
             // Reflect live text changes immediately
             if (string.IsNullOrWhiteSpace(folder))
             {
                 try { lblDetected.Visible = false; } catch { }
                 return;
             }
             _ = UpdateDetectedLabelAsync(folder);
        }

         /// <summary>
         /// Runs on the UI thread up to the await, then on a pool thread after it because of
         /// ConfigureAwait(false); every label change is therefore posted with BeginInvoke.
         /// </summary>
         private async Task UpdateDetectedLabelAsync(string folder)
         {
             // Cancel any previous detect
             try { _detectCts?.Cancel(); } catch { }
             // The new source replaces the field before the scan starts, so the next call cancels
             // this scan.
             _detectCts = new CancellationTokenSource();
             var token = _detectCts.Token;

             // A missing folder hides the label and zeroes the count, so a later split does not
             // use a count from an earlier folder.
             if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
             {
                 try { this.BeginInvoke(new Action(() => { lblDetected.Visible = false; _detectedPdfCount = 0; })); } catch { }
                 return;
             }

             // Show scanning state quickly
             try { this.BeginInvoke(new Action(() => { lblDetected.Visible = true; lblDetected.ForeColor = System.Drawing.Color.Gray; lblDetected.Text = "Scanning PDFs..."; })); } catch { }

             try
             {
                 // Walks the whole tree for *.pdf, adding each file's length. A file whose size
                 // cannot be read is skipped. Any other enumeration error ends the walk and keeps
                 // the partial totals, while cancellation is rethrown so no label update follows.
                 var (count, totalBytes) = await Task.Run(() =>
                 {
                     long c = 0, b = 0;
                     try
                     {
                         foreach (var f in Directory.EnumerateFiles(folder, "*.pdf", SearchOption.AllDirectories))
                         {
                             // The token is checked once per file, so cancelling a scan of a large
                             // tree takes effect at the next file rather than at the end.
                             if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();
                             try
                             {
                                 var fi = new FileInfo(f);
                                 b += fi.Length;
                                 c++;
                             }
                             catch { }
                         }
                     }
                     catch (OperationCanceledException) { throw; }
                     catch { }
                     return (c, b);
                 }, token).ConfigureAwait(false);

                 // Example: 1,572,864 bytes in total across 12 files shows as "12 PDFs detected
                 // (1.5 MB)".
                 var human = FormatBytes(totalBytes);
                 this.BeginInvoke(new Action(() =>
                 {
                     lblDetected.ForeColor = System.Drawing.Color.FromArgb(45, 160, 75);
                     lblDetected.Text = string.Format("✔ {0} PDFs detected ({1})", count.ToString("N0"), human);
                     lblDetected.Visible = true;
                     // The stored count is updated together with the label, on the UI thread, so a
                     // split started later reads the value the user can see.
                     _detectedPdfCount = count;
                 }));
             }
             catch (OperationCanceledException) { }
             catch (Exception ex)
             {
                 // An unexpected scan failure is written to the console and the label is hidden
                 // rather than left showing "Scanning".
                 Console.WriteLine($"Warning: scanning PDFs failed: {ex.Message}");
                 try { this.BeginInvoke(new Action(() => { lblDetected.Visible = false; _detectedPdfCount = 0; })); } catch { }
             }
         }

        /// <summary>
        /// Binary units with up to two decimals, choosing the largest unit the value reaches: 1023
        /// gives "1023 B", 1536 gives "1.5 KB", and 3,221,225,472 gives "3 GB".
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            if (bytes >= 1024L * 1024L * 1024L) return string.Format("{0:0.##} GB", bytes / (double)(1024L * 1024L * 1024L));
            if (bytes >= 1024L * 1024L) return string.Format("{0:0.##} MB", bytes / (double)(1024L * 1024L));
            if (bytes >= 1024L) return string.Format("{0:0.##} KB", bytes / (double)1024L);
            return string.Format("{0} B", bytes);
        }

        /// <summary>
        /// Validates both folders before starting the worker; unlike the other actions it does not
        /// derive a destination, so an empty or missing destination is refused. Returns false when
        /// nothing was started.
        /// </summary>
        private bool StartExtraction()
        {
            // On failure the cursor is restored right away; on success it is restored in
            // BgWorker_RunWorkerCompleted.
            this.Cursor = Cursors.WaitCursor;
            try { if (toolStripProgressBar != null) toolStripProgressBar.Value = 0; } catch { }

            string sourceDir = txtSource.Text;
            string destDir = txtDest.Text;

            if (!Directory.Exists(sourceDir))
            {
                MessageBox.Show("Source directory does not exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Cursor = Cursors.Default;
                return false;
            }
            if (!Directory.Exists(destDir))
            {
                MessageBox.Show("Destination directory does not exist.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Cursor = Cursors.Default;
                return false;
            }

            // The pattern "*" makes FindFiles match every file, not only PDFs.
            string filter = "*";

            // The three strings are unpacked in BgWorker_DoWork by position: source, destination,
            // filter.
            bgWorker.RunWorkerAsync(new[] { sourceDir, destDir, filter });
            return true;
        }

        private void btnStart_Click(object sender, EventArgs e) => StartExtraction();

        /// <summary>
        /// The filter is a semicolon-separated list of search patterns, each searched separately. A
        /// pattern that fails is logged and skipped, and Distinct drops paths matched by more than
        /// one pattern; for example, "*.pdf;*.PDF" on a case-insensitive file system returns each
        /// file once.
        /// </summary>
        public List<string> FindFiles(string directory, string filter, bool searchSubdirectories = true)
        {
            string[] extensions = filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> files = new List<string>();
            foreach (string ext in extensions)
            {
                try
                {
                    files.AddRange(Directory.GetFiles(directory, ext.Trim(),
                        searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly));
                }
                catch (UnauthorizedAccessException ex)
                {
                    Console.WriteLine($"Access denied for directory {directory}: {ex.Message}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Error accessing directory {directory}: {ex.Message}");
                }
            }
            return files.Distinct().ToList();
        }

        /// <summary>
        /// Runs on a pool thread and copies every matching file flat into the destination, so files
        /// from different subfolders with the same name are kept apart only by the numbered suffix
        /// below.
        /// </summary>
        private void BgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] args = (string[])e.Argument;
            string sourceDir = args[0];
            string destinationDir = args[1];
            string filter = args[2];

            List<string> matchingFiles = FindFiles(sourceDir, filter);
            int total = matchingFiles.Count;
            int processed = 0;

            Console.WriteLine("Matching files:");
            foreach (string file in matchingFiles)
            {
                string fileName = Path.GetFileName(file);
                string destinationFile = Path.Combine(destinationDir, fileName);

                // Collisions get " (n)" before the extension, counting up from 1: if report.pdf
                // and report (1).pdf both exist, the copy becomes report (2).pdf.
                if (File.Exists(destinationFile))
                {
                    int count = 1;
                    string fileNameWOExt = Path.GetFileNameWithoutExtension(fileName);
                    string fileExtension = Path.GetExtension(fileName);
                    do
                    {
                        string tempFileName = $"{fileNameWOExt} ({count}){fileExtension}";
                        destinationFile = Path.Combine(destinationDir, tempFileName);
                        count++;
                    } while (File.Exists(destinationFile));
                }

                File.Copy(file, destinationFile);
                processed++;
                // Percent of files copied so far, truncated: 3 of 8 files gives 37. Math.Max keeps
                // the divisor at least 1.
                int percent = (int)((processed / (double)Math.Max(1, total)) * 100.0);
                bgWorker.ReportProgress(percent);
            }
            // The copied count becomes e.Result, which RunWorkerCompleted shows in its summary.
            e.Result = processed;
        }

        private void BgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                if (toolStripProgressBar != null)
                {
                    // Clamped to 0–100 because the progress bar throws on values outside its
                    // range.
                    int pct = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                    toolStripProgressBar.Value = pct;
                }
            }
            catch { }
        }

        private void BgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork returns; it restores the cursor set in
            // StartExtraction.
            this.Cursor = Cursors.Default;
            int totalProcessed = (int)e.Result;
            MessageBox.Show($"File copy completed.\nTotal files processed: {totalProcessed}",
                "Completed", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // Clean non-PDFs from destination folder before splitting
        private void CleanDestinationFolder(string destDir)
        {
            if (string.IsNullOrWhiteSpace(destDir) || !Directory.Exists(destDir)) return;
            try
            {
                var all = Directory.GetFiles(destDir, "*", SearchOption.AllDirectories);
                foreach (var f in all)
                {
                    try
                    {
                        var ext = Path.GetExtension(f);
                        if (!ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(f);
                        }
                    }
                    catch (Exception exFile)
                    {
                        Console.WriteLine($"Failed to delete file '{f}': {exFile.Message}");
                    }
                }
            }
            catch (Exception exDir)
            {
                Console.WriteLine($"Failed to clean destination folder '{destDir}': {exDir.Message}");
            }
        }

        /// <summary>
        /// Splits each source PDF into single pages in destDir, then moves the original into
        /// destDir\completed, keeping its relative path, and removes source folders left empty.
        /// Files are processed one at a time on a pool thread; a failure skips that file and the
        /// run goes on.
        /// </summary>
        private async Task RunSplitPagesAsync(string sourceDir, string destDir)
        {
            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (string.IsNullOrWhiteSpace(destDir) || !Directory.Exists(destDir))
            {
                MessageBox.Show("Please select a valid destination folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Gather PDF files recursively
            List<string> pdfFiles;
            try
            {
                // Files under the destination (inside the source when it was derived) are earlier
                // output, such as the originals in completed, and not input.
                pdfFiles = Directory.EnumerateFiles(sourceDir, "*.pdf", SearchOption.AllDirectories).Where(f => !Path.GetFullPath(f).StartsWith(destDir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to enumerate PDF files: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Do not clean destination automatically to avoid deleting user-select files.

            btnSplitPages.Enabled = false;
            this.Cursor = Cursors.WaitCursor;

            int successCount = 0;
            var failedFiles = new List<string>();

            // Prepare progress tracking for status updates
            long totalFiles = Math.Max(1, (_detectedPdfCount > 0 ? _detectedPdfCount : pdfFiles.Count));
            int processedFiles = 0;

            // Prepare completed folder and compute source root for mirroring paths
            var completedFolder = Path.Combine(destDir, "completed");
            // A failure to create completed is only logged; the move below then falls back or
            // fails per file.
            try { Directory.CreateDirectory(completedFolder); } catch (Exception exCreateCompleted) { Console.WriteLine("Warning: could not ensure completed folder '" + completedFolder + "': " + exCreateCompleted.Message); }
            string sourceRootFull;
            // The root keeps exactly one trailing separator so that prefix tests match whole
            // folder names: with root C:\Docs\, the file C:\Docs2\a.pdf does not count as inside
            // the source.
            try { var sf = Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); sourceRootFull = sf + Path.DirectorySeparatorChar; }
            catch { sourceRootFull = sourceDir; if (!sourceRootFull.EndsWith(Path.DirectorySeparatorChar.ToString())) sourceRootFull += Path.DirectorySeparatorChar; }

            // Helper to check directory emptiness
            Func<string, bool> isDirectoryEmpty = (dir) =>
            {
                try
                {
                    if (!Directory.Exists(dir)) return true;
                    return !Directory.EnumerateFileSystemEntries(dir).Any();
                }
                catch { return false; }
            };

            try
            {
                // The loop body runs on a pool thread. The counters it changes are read inside
                // BeginInvoke lambdas on the UI thread, and the code after this await runs back on
                // the UI thread because no ConfigureAwait(false) is used.
                await Task.Run(() =>
                {
                    foreach (var fileToProcess in pdfFiles)
                    {
                        try
                        {
                            // PdfSplitter calls this for page progress, but the percentage shown
                            // is based on files finished, not pages; the page number and file name
                            // only change the status text.
                            var progress = new Action<long, string, int, int>((globalPage, sourcePath, pageIndex, pagesInSource) =>
                            {
                                try
                                {
                                    this.BeginInvoke(new Action(() =>
                                    {
                                        int percentComplete = (int)((processedFiles * 100L) / totalFiles);
                                        percentComplete = Math.Max(0, Math.Min(100, percentComplete));
                                        if (toolStripProgressBar != null) { try { toolStripProgressBar.Value = percentComplete; } catch { } }
                                        var fileName = Path.GetFileName(sourcePath);
                                        if (toolStripStatusLabel != null)
                                        {
                                            toolStripStatusLabel.Text = $"{percentComplete}% | Processing page {globalPage:N0} of {totalFiles} of file {fileName}";
                                        }
                                    }));
                                }
                                catch { }
                            });

                             // Returns the last page number written for this file; the counter
                             // then moves one past it so the next file continues the sequence.
                             long endPage = PdfSplitter.SplitToSinglePages(fileToProcess, destDir, _globalPageCounter, false, progress);
                             _globalPageCounter = endPage + 1;
                             // After splitting completes, move the original source PDF into
                             // the mirrored structure under the `completed/` folder so
                             // relative folder hierarchy from the source is preserved.
                             bool moved = false;
                             string src = null;
                             string dst = null;
                             try
                             {
                                 // Example: with root C:\Docs\, the file C:\Docs\A\x.pdf gets
                                 // relPath A\x.pdf and moves to destDir\completed\A\x.pdf. A file
                                 // outside the root keeps only its name.
                                 src = Path.GetFullPath(fileToProcess);
                                 string relPath;
                                 if (!string.IsNullOrEmpty(sourceRootFull) && src.StartsWith(sourceRootFull, StringComparison.OrdinalIgnoreCase))
                                 {
                                     relPath = src.Substring(sourceRootFull.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                                 }
                                 else
                                 {
                                     relPath = Path.GetFileName(src);
                                 }

                                 dst = Path.Combine(completedFolder, relPath);
                                 var dstDir = Path.GetDirectoryName(dst) ?? completedFolder;
                                 try { Directory.CreateDirectory(dstDir); } catch { }
                                 // An existing file in completed is not overwritten; the name gets
                                 // " (n)", counting up from 1 until a free one is found, as with x
                                 // (1).pdf.
                                 if (File.Exists(dst))
                                 {
                                     var nameNoExt = Path.GetFileNameWithoutExtension(dst);
                                     var ext = Path.GetExtension(dst);
                                     int idx = 1;
                                     while (true)
                                     {
                                         var cand = Path.Combine(dstDir, nameNoExt + " (" + idx + ")" + ext);
                                         if (!File.Exists(cand)) { dst = cand; break; }
                                         idx++;
                                     }
                                 }

                                 try
                                 {
                                     // If the move fails, the code copies and then deletes. moved
                                     // is still set to true when that delete fails, so the
                                     // original can remain in the source while pruning is
                                     // attempted.
                                     File.Move(src, dst);
                                     moved = true;
                                 }
                                 catch (Exception exMove)
                                 {
                                     // Fallback: if move fails (cross-volume or locked), attempt copy+delete
                                     try
                                     {
                                         File.Copy(src, dst);
                                         try { File.Delete(src); } catch { }
                                         moved = true;
                                     }
                                     catch (Exception exCopy)
                                     {
                                         Console.WriteLine("Warning: failed to relocate original '" + src + "' to '" + dst + "': Move error: " + exMove.Message + "; Copy error: " + exCopy.Message);
                                         moved = false;
                                     }
                                 }
                             }
                             catch (Exception exOuter)
                             {
                                 Console.WriteLine("Warning: unable to move original PDF '" + fileToProcess + "' to completed folder: " + exOuter.Message);
                                 moved = false;
                             }

                             // After moving the original, also try to remove any empty source subfolders
                             // We compute the directory from which the original was removed (parent), and ascend
                             // until the source root or a non-empty directory is encountered.
                             if (moved && !string.IsNullOrEmpty(src))
                             {
                                 try
                                 {
                                     // Climbs from the original's folder toward the source root,
                                     // deleting each folder that is now empty and stopping at the
                                     // first non-empty one, at the root itself, or on any delete
                                     // error. Example: after moving C:\Docs\A\B\x.pdf, B is
                                     // removed, then A if it is empty too, but never C:\Docs.
                                     string parent = Path.GetDirectoryName(src);

                                     while (!string.IsNullOrEmpty(parent) && parent.Length >= sourceRootFull.Length && parent.StartsWith(sourceRootFull, StringComparison.OrdinalIgnoreCase) && !string.Equals(parent.TrimEnd(Path.DirectorySeparatorChar), sourceRootFull.TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                                     {
                                         if (!isDirectoryEmpty(parent)) break;
                                         // Directory is empty - delete non-recursively
                                         try
                                         {
                                             // Directory.Delete without the recursive flag throws
                                             // if the folder is not empty, which ends the climb
                                             // through the catch below.
                                             Directory.Delete(parent); // non-recursive delete
                                             parent = Path.GetDirectoryName(parent);
                                         }
                                         catch { break; }
                                     }
                                 }
                                 catch (Exception exClean)
                                 {
                                     Console.WriteLine("Warning: while cleaning empty source folders after moving '" + src + "': " + exClean.Message);
                                 }
                             }
                             // Counts the split as a success even if moving the original failed;
                             // only an exception from the split or later steps in this try lands
                             // in failedFiles.
                             ++successCount;
                             // Update overall progress based on per-file completion; use file-count progress
                             processedFiles++;
                             // Posts file-based progress after each file, for example "50% |
                             // Finished (20 of 40)".
                             this.BeginInvoke(new Action(() =>
                             {
                                 int percentComplete = (int)((processedFiles * 100L) / totalFiles);
                                 percentComplete = Math.Max(0, Math.Min(100, percentComplete));
                                 try { if (toolStripProgressBar != null) toolStripProgressBar.Value = percentComplete; } catch { }
                                 if (toolStripStatusLabel != null)
                                 {
                                     toolStripStatusLabel.Text = $"{percentComplete}% | Finished ({processedFiles} of {totalFiles})";
                                 }
                             }));
                        }
                        catch (Exception ex)
                        {
                            // The file's name and error are kept for the summary and logged; the
                            // loop then moves on to the next file.
                            lock (failedFiles) failedFiles.Add(Path.GetFileName(fileToProcess) + ": " + ex.Message);
                            Console.WriteLine("Failed to split '" + fileToProcess + "': " + ex.Message);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures outside the per-file try, such as from Task.Run itself, reach this
                // box.
                MessageBox.Show("An error occurred during splitting: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Runs back on the UI thread. It re-enables the Split button and hides the pause
                // controls even when the run stopped early.
                this.Cursor = Cursors.Default;
                btnSplitPages.Enabled = true;
                try { this.BeginInvoke(new Action(() => { ShowSplitControls(false); })); } catch { }
            }

            // The summary counts successes and failures; failure details go only to the console.
            var summary = $"Split complete. Processed {successCount} PDF file(s).";
            if (failedFiles.Count > 0)
            {
                summary += $"\nFailed to process {failedFiles.Count} file(s). See output for details.";
                foreach (var f in failedFiles) Console.WriteLine(f);
            }

            MessageBox.Show(summary, "Split To Pages", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Runs its steps in a fixed order: validate the source, resolve the destination, refuse
        /// unsafe destinations, clear the earlier split output, run optional deduplication, reset
        /// the page counter, start the split. The guards must stay ahead of the reset, because the
        /// reset deletes files.
        /// </summary>
        private async void btnSplitPages_Click(object sender, EventArgs e)
        {
            var destDir = txtDest.Text;
            var sourceDir = txtSource.Text;

            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Ensure destination exists (auto-derive to source/split_pdfs if empty)
            string fullDest;
            bool destWasAuto;
            try
            {
                fullDest = EnsureDestinationFolder(sourceDir, ref destDir, out destWasAuto);
                if (destWasAuto) txtDest.Text = destDir; // reflect auto-selected path
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid destination path: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Safety guard: validate destination before any reset/delete
            var root = Path.GetPathRoot(fullDest) ?? string.Empty;
            // Refuses a drive root, because the destination is reset below.
            // GetFullPath has already trimmed "C:\" to "C:", so the root is trimmed the same way
            // before the two are compared.
            if (string.Equals(fullDest, root?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("Refusing to reset a drive root as destination. Choose a non-root destination folder.", "Invalid Destination", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The overlap check is skipped for the derived split_pdfs folder, because it sits
            // inside the source on purpose and RunSplitPagesAsync leaves files under the
            // destination out of its input.
            if (!destWasAuto)
            {
                // Compare full, normalized paths with trailing separators to avoid prefix issues
                string absSource;
                try { absSource = Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
                catch (Exception exSrc) { MessageBox.Show("Invalid source path: " + exSrc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); return; }

                // Both paths get a trailing separator so that prefix tests match whole folders.
                // Example: source C:\Docs and destination C:\Docs\out gives C:\Docs\out\, which
                // starts with C:\Docs\, so it is refused; C:\Docs2 gives C:\Docs2\, which does
                // not, so it is allowed.
                string absDest = (fullDest.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) ? fullDest : fullDest + Path.DirectorySeparatorChar);
                string sourceWithSep = (absSource.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase) ? absSource : absSource + Path.DirectorySeparatorChar);

                if (string.Equals(fullDest, absSource, StringComparison.OrdinalIgnoreCase) || absDest.StartsWith(sourceWithSep, StringComparison.OrdinalIgnoreCase) || sourceWithSep.StartsWith(absDest, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("Destination folder is the same as, a parent of, or a child of the source folder. Reset is not allowed to avoid deleting source files. Choose a different destination.", "Invalid Folders", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }

            // Reset destination: remove the earlier split output
            try
            {
                // Only page_N.pdf files and the flatten and compress state files go here, and
                // merged_pdfs below; completed, Duplicate Files and any other file stay. The
                // guards above must stay ahead of these lines.
                Directory.CreateDirectory(fullDest);
                // Matches whole file names, ignoring case: page_12.pdf and flatten.state.json are
                // deleted, while page_12 (1).pdf, merged.pdf and files in subfolders are kept.
                foreach (var old in Directory.GetFiles(fullDest).Where(f => Regex.IsMatch(Path.GetFileName(f), @"^(page_\d+\.pdf|flatten\.state\.json|compress\.state\.json)$", RegexOptions.IgnoreCase)))
                    File.Delete(old);
                // Recreate common subfolders upfront
                var mergedFolder = Path.Combine(fullDest, "merged_pdfs");
                // merged_pdfs is deleted with its contents and recreated empty, so old segments do
                // not mix with a new split.
                if (Directory.Exists(mergedFolder)) Directory.Delete(mergedFolder, true);
                Directory.CreateDirectory(mergedFolder);
                var completedFolder = Path.Combine(fullDest, "completed");
                try { if (!Directory.Exists(completedFolder)) Directory.CreateDirectory(completedFolder); } catch (Exception exC) { MessageBox.Show("Warning: could not create 'completed' folder: " + exC.Message + "\nSplitting will continue but originals may not be moved.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to reset destination folder: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // If dedupe checkbox is checked, run dedupe first before splitting
            try
            {
                // Runs before the split so duplicates are moved before RunSplitPagesAsync lists
                // the source. A failure only warns, and the split still runs.
                if (chkDeduplication != null && chkDeduplication.Checked)
                {
                    var moved = PdfDeduplicator.MoveDuplicatePdfs(sourceDir, fullDest, "Duplicate Files");
                    foreach (var m in moved) Console.WriteLine("Duplicate moved: " + m);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Deduplication failed: " + ex.Message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Reset global page counter for new session
            _globalPageCounter = 1;

            // Start the async run
            var src = txtSource.Text;
            // The source is read again from the textbox and both folders are re-checked right
            // before the run starts.
            var dst = fullDest;

            if (string.IsNullOrWhiteSpace(src) || !Directory.Exists(src))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrWhiteSpace(dst) || !Directory.Exists(dst))
            {
                MessageBox.Show("Please select a valid destination folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Called before every split run and before the Pause button is shown.
            PdfSplitter.ResetRequests();
            ShowSplitControls(true);

            await RunSplitPagesAsync(src, dst);
        }

        /// <summary>
        /// Merges single-page PDFs into segments within a size limit and a page limit. The pages
        /// come from the Split PDFs Folder if one is given, otherwise from the destination, and the
        /// output always goes to destination\merged_pdfs.
        /// </summary>
        private async void btnCreateSegments_Click(object sender, EventArgs e)
        {
            var sourceDir = txtSource.Text;
            var destDir = txtDest.Text;
            var splitFolder = txtSplitPdfs?.Text;

            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Ensure destination exists (auto-derive to source/split_pdfs if empty)
            string fullDest;
            bool destWasAuto;
            try
            {
                fullDest = EnsureDestinationFolder(sourceDir, ref destDir, out destWasAuto);
                if (destWasAuto) txtDest.Text = destDir; // reflect auto-selected path
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid destination path: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A blank Split PDFs Folder keeps the destination as the input; a folder that is named
            // but missing stops the action instead of falling back.
            string mergeSourceFolder = fullDest; // default: segments will be read from the destination

            if (!string.IsNullOrWhiteSpace(splitFolder))
            {
                try
                {
                    var fullSplitFolder = Path.GetFullPath(splitFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                    if (Directory.Exists(fullSplitFolder))
                    {
                        mergeSourceFolder = fullSplitFolder;
                    }
                    else
                    {
                        MessageBox.Show("The selected Split PDFs Folder does not exist. Please choose a valid folder or leave it empty.", "Invalid Folder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Invalid Split PDFs Folder: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // Stays 0 if the control is missing, which the size check below then rejects.
            double maxSizeMb = 0;
            if (numFinalSizeMb != null)
                maxSizeMb = (double)numFinalSizeMb.Value;

            // Enforce licensed max output size
            try
            {
                var licensed = LicenseHelpers.GetLicensedFeatures();
                if (licensed != null)
                {
                    if (!licensed.MergeEnabled)
                    {
                        MessageBox.Show("Merging is not enabled in this license.", "Feature Disabled", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    // The entered size is capped at the licensed maximum and the control is
                    // updated to match. Example: a licence of 250 MB with 400 entered merges with
                    // 250. Errors while reading the license are ignored and the entered size is
                    // used.
                    if (maxSizeMb > licensed.MaxOutputMb)
                    {
                        maxSizeMb = licensed.MaxOutputMb;
                        try { if (numFinalSizeMb != null) numFinalSizeMb.Value = (decimal)licensed.MaxOutputMb; } catch { }
                    }
                }
            }
            catch { }

            // Read as an int from the control (range 1–100000); 0 is passed only if the control is
            // missing or the read fails.
            int maxPages = 0;
            if (numMaxPages != null)
            {
                try { maxPages = (int)numMaxPages.Value; } catch { maxPages = 0; }
            }

            if (maxSizeMb <= 0)
            {
                MessageBox.Show("Size must be greater than zero.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Reset merged_pdfs folder before creating segments
            try
            {
                // merged_pdfs is emptied before the run so the result count and folder hold only
                // this run's segments.
                var mergedFolder = Path.Combine(fullDest, "merged_pdfs");
                if (Directory.Exists(mergedFolder)) Directory.Delete(mergedFolder, true);
                Directory.CreateDirectory(mergedFolder);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to reset merged_pdfs folder: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Disable button while processing and change cursor
            btnCreateSegments.Enabled = false;
            // The current cursor is saved so the finally block restores it rather than forcing the
            // default.
            var previousCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            // Track last reported progress and file for final status update
            int lastPercent = 0;
            string lastFile = string.Empty;

            // Progress reporting setup: Action<int, string>
            var progress = new Action<int, string>((percent, file) =>
            {
                try
                {
                    lastPercent = percent;
                    lastFile = file ?? string.Empty;

                    this.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (toolStripProgressBar != null)
                            {
                                toolStripProgressBar.Value = Math.Max(0, Math.Min(100, percent));
                            }
                        }
                        catch { }

                        if (toolStripStatusLabel != null)
                        {
                            if (!string.IsNullOrEmpty(file))
                            {
                                toolStripStatusLabel.Text = $"{percent}% | Creating segments (processing {Path.GetFileName(file)})";
                            }
                            else
                            {
                                toolStripStatusLabel.Text = $"{percent}% | Creating segments";
                            }
                        }
                    }));
                }
                catch { }
            });

            // Ensure merged_pdfs output folder exists before running merge so PDF files are written directly into it
            var destMergedFolder = Path.Combine(fullDest, "merged_pdfs");
            // Emptied again just before the merge; the target folder is then passed to the merger
            // as its output location.
            try
            {
                if (Directory.Exists(destMergedFolder)) Directory.Delete(destMergedFolder, true);
                Directory.CreateDirectory(destMergedFolder);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to reset merged_pdfs folder: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            List<string> createdSegments = null;
            try
            {
                // Runs on a pool thread. Because of ConfigureAwait(false), the code after the
                // await also continues off the UI thread, which is why the finally block uses
                // BeginInvoke.
                createdSegments = await Task.Run(() =>
                {
                    // Write segments directly into the merged_pdfs output folder
                    return PdfSizeSegmenter.MergeSinglePagesIntoSegments(
                        mergeSourceFolder,
                        maxSizeMb,
                        maxPages,
                        "merged",
                        false,
                        progress,
                        destMergedFolder);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // On failure the error box is posted and the method returns; the finally block
                // still restores the cursor and button.
                this.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show("An error occurred while creating PDF segments: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }));
                return;
            }
            finally
            {
                // UI cleanup must run on UI thread
                this.BeginInvoke(new Action(() =>
                {
                    this.Cursor = previousCursor;
                    btnCreateSegments.Enabled = true;

                    // Set final status: show 100% if completed or synthesize with last progress
                    if (toolStripProgressBar != null)
                    {
                        try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { }
                    }

                    if (toolStripStatusLabel != null)
                    {
                        // A last report of 100 counts as complete. Anything lower is shown as
                        // paused at the last file, or as plain progress when no file was reported.
                        if (lastPercent >= 100)
                        {
                            toolStripStatusLabel.Text = "Segment creation complete";
                        }
                        else if (!string.IsNullOrEmpty(lastFile))
                        {
                            toolStripStatusLabel.Text = $"{lastPercent}% | Paused processing {Path.GetFileName(lastFile)}";
                        }
                        else
                        {
                            toolStripStatusLabel.Text = $"{lastPercent}% | Create segments";
                        }
                    }
                }));
            }

            // A null list counts as zero segments; the folder is added to the summary only when
            // something was created.
            var segmentCount = createdSegments?.Count ?? 0;
            var summary = $"PDF segment creation complete. {segmentCount} file(s) created.";
            if (segmentCount > 0)
            {
                summary += $"\nFolder: {Path.Combine(fullDest, "merged_pdfs")}";
            }

            MessageBox.Show(summary, "Create PDF Segments", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Flattens the files in the resolved destination, not the source. The pass is started
        /// without awaiting and stored in _flattenTask, so the Resume handler can tell whether it
        /// is still running; the handler itself returns at once.
        /// </summary>
        private void btnFlatten_Click(object sender, EventArgs e)
        {
            // require an explicit source folder
            var sourceDir = txtSource.Text;
            var destDir = txtDest.Text;

            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Ensure destination exists (auto-derive to source/split_pdfs if empty)
            string fullDest;
            bool destWasAuto;
            try
            {
                fullDest = EnsureDestinationFolder(sourceDir, ref destDir, out destWasAuto);
                if (destWasAuto) txtDest.Text = destDir; // reflect auto-selected path
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid destination path: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Called before every flatten start, ahead of showing the Pause button.
            PdfFlattener.ResetRequests();
            ShowFlattenControls(true);
            btnFlatten.Enabled = false;
            btnPauseFlatten.Visible = true;
            try { btnResumeFlatten.Visible = false; } catch { }
            try { btnCancelFlatten.Visible = false; } catch { }

            var previousCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            // track last reported progress and file so UI can reflect pause/cancel state
            int lastPercent = 0;
            string lastFile = string.Empty;

            // Runs on the flatten thread. It keeps the latest percent and file in captured locals
            // for the pause status in the finally block, and posts the visible update to the UI
            // thread.
            var progress = new Action<int, string>((percent, file) =>
            {
                try
                {
                    lastPercent = percent;
                    lastFile = file ?? string.Empty;

                    this.BeginInvoke(new Action(() =>
                    {
                        try { if (toolStripProgressBar != null) toolStripProgressBar.Value = Math.Max(0, Math.Min(100, percent)); } catch { }
                        if (toolStripStatusLabel != null)
                        {
                            if (!string.IsNullOrEmpty(file)) toolStripStatusLabel.Text = $"{percent}% | Flattening {Path.GetFileName(file)}";
                            else toolStripStatusLabel.Text = $"{percent}% | Flattening";
                        }
                    }));
                }
                catch { }
            });

            // Started without awaiting. The result defaults to Completed, a failure is shown and
            // ends the run as cancelled, and the finally block posts the final button and status
            // state.
            _flattenTask = Task.Run(() =>
            {
                FlattenResult result = FlattenResult.Completed;
                try
                {
                    int dpiValue = 150;
                    try { dpiValue = (int)numDpi.Value; } catch { dpiValue = 150; }
                    // The DPI comes from the shared numDpi control (range 1–2400), with 150 used
                    // only if reading it fails.
                    result = PdfFlattener.FlattenPagesInFolder(fullDest, progress, dpiValue);
                }
                catch (Exception ex)
                {
                    // An exception is reported and treated as a cancelled pass, so the UI never
                    // shows "Flatten complete" after an error.
                    result = FlattenResult.Cancelled;
                    this.BeginInvoke(new Action(() => MessageBox.Show("An error occurred while flattening PDFs: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                }
                finally
                {
                    // The final UI state is posted once per pass, whatever the outcome, and it
                    // also restores the cursor and re-enables the Flatten button.
                    this.BeginInvoke(new Action(() =>
                    {
                        this.Cursor = previousCursor;
                        btnFlatten.Enabled = true;

                        // Final UI state based on completion result
                        if (result == FlattenResult.Completed)
                        {
                            ShowFlattenControls(false);
                            if (toolStripProgressBar != null) toolStripProgressBar.Value = 100;
                            if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Flatten complete";
                        }
                        else if (result == FlattenResult.Paused)
                        {
                            // show Resume so user can continue
                            try { btnPauseFlatten.Visible = false; } catch { }
                            // After a pause only Resume is shown; the bar keeps the last reported
                            // percent.
                            try { btnResumeFlatten.Visible = true; } catch { }
                            try { btnCancelFlatten.Visible = false; } catch { }

                            if (toolStripProgressBar != null)
                            {
                                // ensure progress bar reflects last processed percent
                                try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { }
                            }

                            if (toolStripStatusLabel != null)
                            {
                                if (!string.IsNullOrEmpty(lastFile)) toolStripStatusLabel.Text = $"{lastPercent}% | Paused processing {Path.GetFileName(lastFile)}";
                                else toolStripStatusLabel.Text = $"{lastPercent}% | Paused";
                            }
                        }
                        else
                        {
                            // Cancelled
                            ShowFlattenControls(false);
                            if (toolStripProgressBar != null) { try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { } }
                            if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Flatten cancelled";
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// The buttons change at once. When FlattenPagesInFolder returns Paused, the running pass's
        /// finally block posts the same button state along with the paused status text.
        /// </summary>
        private void btnPauseFlatten_Click(object sender, EventArgs e)
        {
            try
            {
                // Single-click pause semantics
                PdfFlattener.PauseRequested = true;
                try { btnPauseFlatten.Visible = false; } catch { }
                try { btnResumeFlatten.Visible = true; } catch { }
                try { btnCancelFlatten.Visible = false; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Clears the pause flag first. If the earlier pass is still running, that is all. If it
        /// has finished, a new pass starts on txtDest.Text, which is why btnFlatten_Click writes a
        /// derived destination back to the textbox. This path does not change the cursor or the
        /// Flatten button.
        /// </summary>
        private void btnResumeFlatten_Click(object sender, EventArgs e)
        {
            try
            {
                // Resume semantics
                PdfFlattener.PauseRequested = false;
                try { btnResumeFlatten.Visible = false; } catch { }
                try { btnPauseFlatten.Visible = true; } catch { }
                try { btnCancelFlatten.Visible = false; } catch { }

                // A pass that has not stopped yet goes on by itself now that the flag is clear.
                if (_flattenTask != null && !_flattenTask.IsCompleted) return;

                var destDir = txtDest.Text;
                int dpi = 150;
                try { dpi = (int)numDpi.Value; } catch { dpi = 150; }

                int lastPercent = 0;
                string lastFile = string.Empty;

                var progress = new Action<int, string>((p, f) =>
                {
                    lastPercent = p; lastFile = f ?? string.Empty;
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            try { if (toolStripProgressBar != null) toolStripProgressBar.Value = Math.Max(0, Math.Min(100, p)); } catch { }
                            if (toolStripStatusLabel != null)
                            {
                                if (!string.IsNullOrEmpty(f)) toolStripStatusLabel.Text = $"{p}% | Flattening {Path.GetFileName(f)}";
                                else toolStripStatusLabel.Text = $"{p}% | Flattening";
                            }
                        }));
                    }
                    catch { }
                });

                _flattenTask = Task.Run(() =>
                {
                    FlattenResult result = FlattenResult.Completed;
                    try
                    {
                        // The new pass reads the same folder and uses the DPI as it is now, so a
                        // DPI changed while paused applies to the rest of the work.
                        result = PdfFlattener.FlattenPagesInFolder(destDir, progress, dpi);
                    }
                    catch (Exception ex)
                    {
                        result = FlattenResult.Cancelled;
                        this.BeginInvoke(new Action(() => MessageBox.Show("An error occurred while flattening PDFs: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    }
                    finally
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (result == FlattenResult.Completed)
                            {
                                ShowFlattenControls(false);
                                if (toolStripProgressBar != null) toolStripProgressBar.Value = 100;
                                if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Flatten complete";
                            }
                            else if (result == FlattenResult.Paused)
                            {
                                // pause occurred during resume
                                try { btnPauseFlatten.Visible = false; } catch { }
                                try { btnResumeFlatten.Visible = true; } catch { }
                                try { btnCancelFlatten.Visible = false; } catch { }

                                if (toolStripProgressBar != null)
                                {
                                    try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { }
                                }
                                if (toolStripStatusLabel != null)
                                {
                                    if (!string.IsNullOrEmpty(lastFile)) toolStripStatusLabel.Text = $"{lastPercent}% | Paused processing {Path.GetFileName(lastFile)}";
                                    else toolStripStatusLabel.Text = $"{lastPercent}% | Paused";
                                }
                            }
                            else
                            {
                                ShowFlattenControls(false);
                                if (toolStripProgressBar != null) { try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { } }
                                if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Flatten cancelled";
                            }
                        }));
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Only sets the flag and hides the controls; the status text "Flatten cancelled" comes
        /// from the running pass's finally block once it returns.
        /// </summary>
        private void btnCancelFlatten_Click(object sender, EventArgs e)
        {
            try
            {
                PdfFlattener.CancelRequested = true;
                try { btnPauseFlatten.Visible = false; } catch { }
                try { btnResumeFlatten.Visible = false; } catch { }
                try { btnCancelFlatten.Visible = false; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Only the Pause button follows the argument; Resume and Cancel are hidden in both cases
        /// and shown later by the pause handling.
        /// </summary>
        private void ShowFlattenControls(bool visible)
        {
            try
            {
                btnPauseFlatten.Visible = visible;
                btnResumeFlatten.Visible = false;
                btnCancelFlatten.Visible = false;
            }
            catch { }
        }

        /// <summary>
        /// Shows or hides the Pause button for compression; Resume is always hidden here and shown
        /// only after a pause.
        /// </summary>
        private void ShowCompressControls(bool visible)
        {
            try
            {
                btnPauseCompress.Visible = visible;
                btnResumeCompress.Visible = false;
            }
            catch { }
        }

        /// <summary>
        /// Starts the compress run without awaiting it; RunCompressAsync reports its own errors and
        /// final state.
        /// </summary>
        private async void btnCompress_Click(object sender, EventArgs e)
        {
            RunCompressAsync();
        }

        /// <summary>
        /// An async void method, so exceptions before its first await, such as in validation,
        /// surface on the UI thread. It validates folders, reads the options, runs PdfCompressor on
        /// the destination and then posts the final UI state.
        /// </summary>
        private async void RunCompressAsync()
        {
            var sourceDir = txtSource.Text;
            var destDir = txtDest.Text;

            if (string.IsNullOrWhiteSpace(sourceDir) || !Directory.Exists(sourceDir))
            {
                MessageBox.Show("Please select a valid source folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Ensure destination exists (auto-derive to source/split_pdfs if empty)
            string resolvedDest;
            bool destWasAuto;
            try
            {
                resolvedDest = EnsureDestinationFolder(sourceDir, ref destDir, out destWasAuto);
                if (destWasAuto) txtDest.Text = destDir; // reflect auto-selected path
            }
            catch (Exception ex)
            {
                MessageBox.Show("Invalid destination path: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The resolved path is checked again before any compress state changes.
            if (string.IsNullOrWhiteSpace(resolvedDest) || !Directory.Exists(resolvedDest))
            {
                MessageBox.Show("Please select a valid destination folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            PdfCompressor.ResetRequests();
            ShowCompressControls(true);
            btnCompress.Enabled = false;
            btnPauseCompress.Visible = true;
            btnResumeCompress.Visible = false;

            var previousCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;

            int lastPercent = 0;
            string lastFile = string.Empty;

            string colorMode = "No Change";
            // The mode is the selected item's text, one of the three entries added in
            // InitializeComponent. With nothing selected, which is the initial state, it stays "No
            // Change".
            try { if (cmbColor != null && cmbColor.SelectedIndex >= 0) { var sel = cmbColor.SelectedItem?.ToString(); colorMode = sel ?? "No Change"; } } catch { colorMode = "No Change"; }

            int dpi = 150;
            try { dpi = (int)numDpi.Value; } catch { dpi = 150; }
            // JPEG quality is fixed at 85 here and in the Resume handler; no control feeds it.
            int jpegQuality = 85; // default

            var progress = new Action<int, string>((percent, file) =>
            {
                try
                {
                    lastPercent = percent;
                    lastFile = file ?? string.Empty;
                    this.BeginInvoke(new Action(() =>
                    {
                        try { if (toolStripProgressBar != null) toolStripProgressBar.Value = Math.Max(0, Math.Min(100, percent)); } catch { }
                        if (toolStripStatusLabel != null)
                        {
                            if (!string.IsNullOrEmpty(file)) toolStripStatusLabel.Text = $"{percent}% | Compressing {Path.GetFileName(file)}";
                            else toolStripStatusLabel.Text = $"{percent}% | Compressing";
                        }
                    }));
                }
                catch { }
            });

            var compressResult = CompressResult.Completed;
            // LongRunning asks the default scheduler for a dedicated thread.
            // CancellationToken.None means this task cannot be cancelled by a token; stopping goes
            // through PdfCompressor's flags.
            var t = Task.Factory.StartNew(() => PdfCompressor.CompressPagesInFolder(resolvedDest, progress, dpi, jpegQuality, colorMode), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            // Stored so btnResumeCompress_Click can see whether this pass is still running before
            // it starts a new one.
            _compressTask = t;
            try
            {
                // ConfigureAwait(false) lets the rest of the method run off the UI thread, so the
                // catch and finally post their UI work with BeginInvoke.
                compressResult = await t.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failure is shown and ends the run as cancelled, not as complete.
                compressResult = CompressResult.Cancelled;
                this.BeginInvoke(new Action(() => MessageBox.Show("An error occurred while compressing PDFs: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
            }
            finally
            {
                // UI cleanup on UI thread
                this.BeginInvoke(new Action(() =>
                {
                    this.Cursor = previousCursor;
                    btnCompress.Enabled = true;

                    // Completed hides the controls and fills the bar, Paused shows Resume with the
                    // last percent and file, and anything else, including an error, is reported as
                    // cancelled.
                    if (compressResult == CompressResult.Completed)
                    {
                        ShowCompressControls(false);
                        if (toolStripProgressBar != null) toolStripProgressBar.Value = 100;
                        if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Compression complete";
                    }
                    else if (compressResult == CompressResult.Paused)
                    {
                        try { btnPauseCompress.Visible = false; } catch { }
                        try { btnResumeCompress.Visible = true; } catch { }
                        if (toolStripProgressBar != null)
                        {
                            try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { }
                        }
                        if (toolStripStatusLabel != null)
                        {
                            if (!string.IsNullOrEmpty(lastFile)) toolStripStatusLabel.Text = $"{lastPercent}% | Paused processing {Path.GetFileName(lastFile)}";
                            else toolStripStatusLabel.Text = $"{lastPercent}% | Paused";
                        }
                    }
                    else
                    {
                        // Cancelled
                        ShowCompressControls(false);
                        if (toolStripProgressBar != null) { try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { } }
                        if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Compression cancelled";
                    }
                }));
            }
        }

        /// <summary>
        /// The buttons change at once; the running pass's finally block shows the paused status
        /// when PdfCompressor returns Paused.
        /// </summary>
        private void btnPauseCompress_Click(object sender, EventArgs e)
        {
            try
            {
                PdfCompressor.PauseRequested = true;
                try { btnPauseCompress.Visible = false; } catch { }
                try { btnResumeCompress.Visible = true; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Mirrors the flatten Resume handler: it clears the flag, returns if the earlier pass is
        /// still running, and otherwise starts a new pass on txtDest.Text with the current DPI and
        /// color mode.
        /// </summary>
        private void btnResumeCompress_Click(object sender, EventArgs e)
        {
            try
            {
                PdfCompressor.PauseRequested = false;
                try { btnResumeCompress.Visible = false; } catch { }
                try { btnPauseCompress.Visible = true; } catch { }

                // A run that has not stopped yet goes on by itself now that the flag is clear.
                if (_compressTask != null && !_compressTask.IsCompleted) return;

                var destDir = txtDest.Text;
                int dpi = 150;
                try { dpi = (int)numDpi.Value; } catch { dpi = 150; }
                int jpegQuality = 85;

                string colorMode = "No Change";
                try { if (cmbColor != null && cmbColor.SelectedIndex >= 0) { colorMode = cmbColor.SelectedItem?.ToString() ?? "No Change"; } } catch { }

                int lastPercent = 0;
                string lastFile = string.Empty;

                var progress = new Action<int, string>((p, f) =>
                {
                    lastPercent = p; lastFile = f ?? string.Empty;
                    try
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            try { if (toolStripProgressBar != null) toolStripProgressBar.Value = Math.Max(0, Math.Min(100, p)); } catch { }
                            if (toolStripStatusLabel != null)
                            {
                                if (!string.IsNullOrEmpty(f)) toolStripStatusLabel.Text = $"{p}% | Compressing {Path.GetFileName(f)}";
                                else toolStripStatusLabel.Text = $"{p}% | Compressing";
                            }
                        }));
                    }
                    catch { }
                });

                // The stored task is the outer Task.Run wrapper, which finishes only after the
                // inner long-running task and its UI posting, so a later Resume waits for the
                // whole pass.
                _compressTask = Task.Run(async () =>
                {
                    CompressResult result = CompressResult.Completed;
                    var t = Task.Factory.StartNew(() => PdfCompressor.CompressPagesInFolder(destDir, progress, dpi, jpegQuality, colorMode), CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                    try
                    {
                        result = await t.ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        result = CompressResult.Cancelled;
                        this.BeginInvoke(new Action(() => MessageBox.Show("An error occurred while compressing PDFs: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    }
                    finally
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (result == CompressResult.Completed)
                            {
                                ShowCompressControls(false);
                                if (toolStripProgressBar != null) toolStripProgressBar.Value = 100;
                                if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Compression complete";
                                // A resumed pass that completes also shows a completion message
                                // box on the UI thread.
                                MessageBox.Show("Compression completed.", "Compress", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else if (result == CompressResult.Paused)
                            {
                                try { btnPauseCompress.Visible = false; } catch { }
                                try { btnResumeCompress.Visible = true; } catch { }
                                if (toolStripProgressBar != null)
                                {
                                    try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { }
                                }
                                if (toolStripStatusLabel != null)
                                {
                                    if (!string.IsNullOrEmpty(lastFile)) toolStripStatusLabel.Text = $"{lastPercent}% | Paused processing {Path.GetFileName(lastFile)}";
                                    else toolStripStatusLabel.Text = $"{lastPercent}% | Paused";
                                }
                            }
                            else
                            {
                                ShowCompressControls(false);
                                if (toolStripProgressBar != null) { try { toolStripProgressBar.Value = Math.Max(0, Math.Min(100, lastPercent)); } catch { } }
                                if (toolStripStatusLabel != null) toolStripStatusLabel.Text = "Compression cancelled";
                            }
                        }));
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Fills the Split PDFs Folder box used as the merge input by btnCreateSegments_Click; no
        /// scan or validation runs until the merge starts.
        /// </summary>
        private void btnBrowseSplitPdfs_Click(object sender, EventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { Description = "Select folder that contains split page_N.pdf files" })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    txtSplitPdfs.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Bound to the progress bar's Click event in InitializeComponent; takes no action.
        /// </summary>
        private void toolStripProgressBar_Click(object sender, EventArgs e)
        {

        }

        private void grpCompressAction_Enter(object sender, EventArgs e)
        {

        }

        private void grpExtractPages_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only Pause follows the argument; Resume and Cancel are hidden here and shown by the
        /// pause handlers.
        /// </summary>
        private void ShowSplitControls(bool visible)
        {
            try
            {
                btnPauseSplit.Visible = visible;
                btnResumeSplit.Visible = false;
                btnCancelSplit.Visible = false;
            }
            catch { }
        }

        /// <summary>
        /// Sets PdfSplitter's pause flag. The split loop in RunSplitPagesAsync keeps its place, so
        /// Resume only needs to clear the flag.
        /// </summary>
        private void btnPauseSplit_Click(object sender, EventArgs e)
        {
            try
            {
                // Single-click pause semantics
                PdfSplitter.PauseRequested = true;
                try { btnPauseSplit.Visible = false; } catch { }
                try { btnResumeSplit.Visible = true; } catch { }
                try { btnCancelSplit.Visible = false; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Unlike the flatten and compress Resume handlers, this starts no new run; it only clears
        /// the flag.
        /// </summary>
        private void btnResumeSplit_Click(object sender, EventArgs e)
        {
            try
            {
                // Resume semantics
                PdfSplitter.PauseRequested = false;
                try { btnResumeSplit.Visible = false; } catch { }
                try { btnPauseSplit.Visible = true; } catch { }
                try { btnCancelSplit.Visible = false; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Sets PdfSplitter's cancel flag and hides the split controls. The split summary and
        /// re-enabled button come from RunSplitPagesAsync's finally block and summary once it
        /// finishes.
        /// </summary>
        private void btnCancelSplit_Click(object sender, EventArgs e)
        {
            try
            {
                PdfSplitter.CancelRequested = true;
                try { btnPauseSplit.Visible = false; } catch { }
                try { btnResumeSplit.Visible = false; } catch { }
                try { btnCancelSplit.Visible = false; } catch { }
            }
            catch { }
        }

        /// <summary>
        /// Disposes the designer container when there is one, then lets the base Form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, nests them in their groups, and wires the click and load
        /// handlers. Numeric ranges are size 1–10000 MB (default 400), pages 1–100000 (default
        /// 100), and DPI 1–2400 (default 120). cmbColor starts with no selection, so compress
        /// treats it as "No Change". The paired Pause and Resume buttons share a position and start
        /// hidden. The title is the assembly name plus major.minor.build, for example "App -
        /// v1.2.3".
        /// </summary>
        private void InitializeComponent()
        {
            this.grpSourceOutput = new GroupBox();
            this.lblSource = new Label();
            this.txtSource = new TextBox();
            this.btnBrowseSource = new Button();
            this.lblDest = new Label();
            this.txtDest = new TextBox();
            this.btnBrowseDest = new Button();
            this.lblDestNote = new Label();
            this.lblDetected = new Label();
            this.lnkCheckUpdates = new LinkLabel();
            this.grpExtractPages = new GroupBox();
            this.btnSplitPages = new Button();
            this.lblExtractDesc = new Label();
            this.chkDeduplication = new CheckBox();
            this.btnPauseSplit = new Button();
            this.btnResumeSplit = new Button();
            this.btnCancelSplit = new Button();
            this.grpFlatten = new GroupBox();
            this.lblFlattenDesc = new Label();
            this.btnFlatten = new Button();
            this.btnPauseFlatten = new Button();
            this.btnResumeFlatten = new Button();
            this.btnCancelFlatten = new Button();
            this.grpCompressOptions = new GroupBox();
            this.grpSegments = new GroupBox();
            this.lblSplitFolder = new Label();
            this.txtSplitPdfs = new TextBox();
            this.btnBrowseSplitPdfs = new Button();
            this.lblSplitNote = new Label();
            this.lblFinalSize = new Label();
            this.lblSegmentsDisabled = new Label();
            this.numFinalSizeMb = new NumericUpDown();
            this.lblMb = new Label();
            this.lblMaxPages = new Label();
            this.numMaxPages = new NumericUpDown();
            this.btnCreateSegments = new Button();
            this.statusStrip = new StatusStrip();
            this.toolStripProgressBar = new ToolStripProgressBar();
            this.toolStripStatusLabel = new ToolStripStatusLabel();
            this.grpCompressAction = new GroupBox();
            this.lblCompressDesc = new Label();
            this.btnCompress = new Button();
            this.btnPauseCompress = new Button();
            this.btnResumeCompress = new Button();
            this.lblDpi = new Label();
            this.numDpi = new NumericUpDown();
            this.lblImageQuality = new Label();
            this.lblColor = new Label();
            this.cmbColor = new ComboBox();
            this.pnlTopActions = new Panel();
            this.grpSourceOutput.SuspendLayout();
            this.grpExtractPages.SuspendLayout();
            this.grpFlatten.SuspendLayout();
            this.grpSegments.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFinalSizeMb)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.grpCompressAction.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDpi)).BeginInit();
            this.pnlTopActions.SuspendLayout();
            this.SuspendLayout();
            // 
            // grpSourceOutput
            // 
            this.grpSourceOutput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpSourceOutput.Controls.Add(this.lblSource);
            this.grpSourceOutput.Controls.Add(this.txtSource);
            this.grpSourceOutput.Controls.Add(this.btnBrowseSource);
            this.grpSourceOutput.Controls.Add(this.lblDest);
            this.grpSourceOutput.Controls.Add(this.txtDest);
            this.grpSourceOutput.Controls.Add(this.btnBrowseDest);
            this.grpSourceOutput.Controls.Add(this.lblDestNote);
            this.grpSourceOutput.Controls.Add(this.lblDetected);
            this.grpSourceOutput.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpSourceOutput.Location = new System.Drawing.Point(18, 9);
            this.grpSourceOutput.Name = "grpSourceOutput";
            this.grpSourceOutput.Padding = new Padding(12);
            this.grpSourceOutput.Size = new System.Drawing.Size(844, 147);
            this.grpSourceOutput.TabIndex = 0;
            this.grpSourceOutput.TabStop = false;
            this.grpSourceOutput.Text = "  Source & Output";
            // 
            // lblSource
            // 
            this.lblSource.AutoSize = true;
            this.lblSource.Location = new System.Drawing.Point(18, 30);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(114, 23);
            this.lblSource.TabIndex = 0;
            this.lblSource.Text = "Source Folder";
            // 
            // txtSource
            // 
            this.txtSource.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSource.Location = new System.Drawing.Point(140, 28);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(560, 30);
            this.txtSource.TabIndex = 1;
            // 
            // btnBrowseSource
            // 
            this.btnBrowseSource.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseSource.Location = new System.Drawing.Point(708, 26);
            this.btnBrowseSource.Name = "btnBrowseSource";
            this.btnBrowseSource.Size = new System.Drawing.Size(100, 28);
            this.btnBrowseSource.TabIndex = 2;
            this.btnBrowseSource.Text = "Browse";
            this.btnBrowseSource.UseVisualStyleBackColor = true;
            this.btnBrowseSource.Click += new EventHandler(this.btnBrowseSource_Click);
            // 
            // lblDest
            // 
            this.lblDest.AutoSize = true;
            this.lblDest.Location = new System.Drawing.Point(18, 64);
            this.lblDest.Name = "lblDest";
            this.lblDest.Size = new System.Drawing.Size(149, 23);
            this.lblDest.TabIndex = 3;
            this.lblDest.Text = "Destination Folder";
            // 
            // txtDest
            // 
            this.txtDest.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtDest.Location = new System.Drawing.Point(140, 62);
            this.txtDest.Name = "txtDest";
            this.txtDest.Size = new System.Drawing.Size(560, 30);
            this.txtDest.TabIndex = 4;
            // 
            // btnBrowseDest
            // 
            this.btnBrowseDest.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseDest.Location = new System.Drawing.Point(708, 60);
            this.btnBrowseDest.Name = "btnBrowseDest";
            this.btnBrowseDest.Size = new System.Drawing.Size(100, 28);
            this.btnBrowseDest.TabIndex = 5;
            this.btnBrowseDest.Text = "Browse";
            this.btnBrowseDest.UseVisualStyleBackColor = true;
            this.btnBrowseDest.Click += new EventHandler(this.btnBrowseDest_Click);
            // 
            // lblDestNote
            // 
            this.lblDestNote.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblDestNote.Font = new System.Drawing.Font("Segoe UI", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDestNote.ForeColor = System.Drawing.Color.Gray;
            this.lblDestNote.Location = new System.Drawing.Point(140, 92);
            this.lblDestNote.Name = "lblDestNote";
            this.lblDestNote.Size = new System.Drawing.Size(560, 34);
            this.lblDestNote.TabIndex = 6;
            this.lblDestNote.Text = "Note: If no destination folder is selected, a split_pdfs folder will be automatically created inside the source folder, and all output will be saved there.";
            // 
            // lblDetected
            // 
            this.lblDetected.AutoSize = true;
            this.lblDetected.ForeColor = System.Drawing.Color.FromArgb(45, 160, 75);
            this.lblDetected.Location = new System.Drawing.Point(18, 124);
            this.lblDetected.Name = "lblDetected";
            this.lblDetected.Size = new System.Drawing.Size(0, 23);
            this.lblDetected.TabIndex = 7;
            this.lblDetected.Visible = false;
            // 
            // lnkCheckUpdates
            // 
            this.lnkCheckUpdates.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lnkCheckUpdates.AutoSize = true;
            this.lnkCheckUpdates.Cursor = Cursors.Hand;
            this.lnkCheckUpdates.LinkBehavior = LinkBehavior.AlwaysUnderline;
            this.lnkCheckUpdates.Location = new System.Drawing.Point(744, 5);
            this.lnkCheckUpdates.Name = "lnkCheckUpdates";
            this.lnkCheckUpdates.Size = new System.Drawing.Size(118, 16);
            this.lnkCheckUpdates.TabIndex = 9;
            this.lnkCheckUpdates.TabStop = true;
            this.lnkCheckUpdates.Text = "Check for Updates";
            this.lnkCheckUpdates.LinkClicked += new LinkLabelLinkClickedEventHandler(this.lnkCheckUpdates_LinkClicked);
            // 
            // grpExtractPages
            // 
            this.grpExtractPages.Controls.Add(this.btnSplitPages);
            this.grpExtractPages.Controls.Add(this.lblExtractDesc);
            this.grpExtractPages.Controls.Add(this.chkDeduplication);
            this.grpExtractPages.Controls.Add(this.btnPauseSplit);
            this.grpExtractPages.Controls.Add(this.btnResumeSplit);
            this.grpExtractPages.Controls.Add(this.btnCancelSplit);
            this.grpExtractPages.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.grpExtractPages.Location = new System.Drawing.Point(18, 163);
            this.grpExtractPages.Name = "grpExtractPages";
            this.grpExtractPages.Padding = new Padding(10);
            this.grpExtractPages.Size = new System.Drawing.Size(412, 140);
            this.grpExtractPages.TabIndex = 0;
            this.grpExtractPages.TabStop = false;
            this.grpExtractPages.Text = "  Extract Pages";
            this.grpExtractPages.Enter += new EventHandler(this.grpExtractPages_Enter);
            // 
            // btnSplitPages
            // 
            this.btnSplitPages.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            this.btnSplitPages.FlatStyle = FlatStyle.Flat;
            this.btnSplitPages.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold);
            this.btnSplitPages.ForeColor = System.Drawing.Color.White;
            this.btnSplitPages.Location = new System.Drawing.Point(18, 30);
            this.btnSplitPages.Name = "btnSplitPages";
            this.btnSplitPages.Size = new System.Drawing.Size(200, 36);
            this.btnSplitPages.TabIndex = 0;
            this.btnSplitPages.Text = "Split PDFs into pages";
            this.btnSplitPages.UseVisualStyleBackColor = false;
            this.btnSplitPages.Click += new EventHandler(this.btnSplitPages_Click);
            // 
            // lblExtractDesc
            // 
            this.lblExtractDesc.AutoSize = true;
            this.lblExtractDesc.Location = new System.Drawing.Point(18, 78);
            this.lblExtractDesc.Name = "lblExtractDesc";
            this.lblExtractDesc.Size = new System.Drawing.Size(379, 23);
            this.lblExtractDesc.TabIndex = 1;
            this.lblExtractDesc.Text = "Creates single-page PDFs for precise size control";
            // 
            // chkDeduplication
            // 
            this.chkDeduplication.AutoSize = true;
            this.chkDeduplication.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.chkDeduplication.Location = new System.Drawing.Point(18, 101);
            this.chkDeduplication.Name = "chkDeduplication";
            this.chkDeduplication.Size = new System.Drawing.Size(125, 24);
            this.chkDeduplication.TabIndex = 2;
            this.chkDeduplication.Text = "Deduplication";
            // 
            // btnPauseSplit
            // 
            this.btnPauseSplit.FlatStyle = FlatStyle.Flat;
            this.btnPauseSplit.Location = new System.Drawing.Point(231, 35);
            this.btnPauseSplit.Name = "btnPauseSplit";
            this.btnPauseSplit.Size = new System.Drawing.Size(80, 28);
            this.btnPauseSplit.TabIndex = 1;
            this.btnPauseSplit.Text = "Pause";
            this.btnPauseSplit.Visible = false;
            this.btnPauseSplit.Click += new EventHandler(this.btnPauseSplit_Click);
            // 
            // btnResumeSplit
            // 
            this.btnResumeSplit.FlatStyle = FlatStyle.Flat;
            this.btnResumeSplit.Location = new System.Drawing.Point(231, 35);
            this.btnResumeSplit.Name = "btnResumeSplit";
            this.btnResumeSplit.Size = new System.Drawing.Size(80, 28);
            this.btnResumeSplit.TabIndex = 2;
            this.btnResumeSplit.Text = "Resume";
            this.btnResumeSplit.Visible = false;
            this.btnResumeSplit.Click += new EventHandler(this.btnResumeSplit_Click);
            // 
            // btnCancelSplit
            // 
            this.btnCancelSplit.FlatStyle = FlatStyle.Flat;
            this.btnCancelSplit.Location = new System.Drawing.Point(317, 35);
            this.btnCancelSplit.Name = "btnCancelSplit";
            this.btnCancelSplit.Size = new System.Drawing.Size(80, 28);
            this.btnCancelSplit.TabIndex = 3;
            this.btnCancelSplit.Text = "Cancel";
            this.btnCancelSplit.Visible = false;
            this.btnCancelSplit.Click += new EventHandler(this.btnCancelSplit_Click);
            // 
            // grpFlatten
            // 
            this.grpFlatten.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.grpFlatten.Controls.Add(this.lblFlattenDesc);
            this.grpFlatten.Controls.Add(this.btnFlatten);
            this.grpFlatten.Controls.Add(this.btnPauseFlatten);
            this.grpFlatten.Controls.Add(this.btnResumeFlatten);
            this.grpFlatten.Controls.Add(this.btnCancelFlatten);
            this.grpFlatten.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.grpFlatten.Location = new System.Drawing.Point(447, 163);
            this.grpFlatten.Name = "grpFlatten";
            this.grpFlatten.Padding = new Padding(10);
            this.grpFlatten.Size = new System.Drawing.Size(412, 140);
            this.grpFlatten.TabIndex = 1;
            this.grpFlatten.TabStop = false;
            this.grpFlatten.Text = "  Flatten PDFs";
            // 
            // lblFlattenDesc
            // 
            this.lblFlattenDesc.AutoSize = true;
            this.lblFlattenDesc.Location = new System.Drawing.Point(18, 30);
            this.lblFlattenDesc.Name = "lblFlattenDesc";
            this.lblFlattenDesc.Size = new System.Drawing.Size(422, 23);
            this.lblFlattenDesc.TabIndex = 0;
            this.lblFlattenDesc.Text = "Renders all PDF elements into a single layer flat image";
            // 
            // btnFlatten
            // 
            this.btnFlatten.BackColor = System.Drawing.Color.FromArgb(46, 204, 113);
            this.btnFlatten.FlatStyle = FlatStyle.Flat;
            this.btnFlatten.ForeColor = System.Drawing.Color.White;
            this.btnFlatten.Location = new System.Drawing.Point(18, 72);
            this.btnFlatten.Name = "btnFlatten";
            this.btnFlatten.Size = new System.Drawing.Size(180, 36);
            this.btnFlatten.TabIndex = 1;
            this.btnFlatten.Text = "Flatten all PDFs";
            this.btnFlatten.UseVisualStyleBackColor = false;
            this.btnFlatten.Click += new EventHandler(this.btnFlatten_Click);
            // 
            // btnPauseFlatten
            // 
            this.btnPauseFlatten.FlatStyle = FlatStyle.Flat;
            this.btnPauseFlatten.Location = new System.Drawing.Point(200, 72);
            this.btnPauseFlatten.Name = "btnPauseFlatten";
            this.btnPauseFlatten.Size = new System.Drawing.Size(80, 28);
            this.btnPauseFlatten.TabIndex = 2;
            this.btnPauseFlatten.Text = "Pause";
            this.btnPauseFlatten.Visible = false;
            this.btnPauseFlatten.Click += new EventHandler(this.btnPauseFlatten_Click);
            // 
            // btnResumeFlatten
            // 
            this.btnResumeFlatten.FlatStyle = FlatStyle.Flat;
            this.btnResumeFlatten.Location = new System.Drawing.Point(200, 72);
            this.btnResumeFlatten.Name = "btnResumeFlatten";
            this.btnResumeFlatten.Size = new System.Drawing.Size(80, 28);
            this.btnResumeFlatten.TabIndex = 3;
            this.btnResumeFlatten.Text = "Resume";
            this.btnResumeFlatten.Visible = false;
            this.btnResumeFlatten.Click += new EventHandler(this.btnResumeFlatten_Click);
            // 
            // btnCancelFlatten
            // 
            this.btnCancelFlatten.FlatStyle = FlatStyle.Flat;
            this.btnCancelFlatten.Location = new System.Drawing.Point(300, 72);
            this.btnCancelFlatten.Name = "btnCancelFlatten";
            this.btnCancelFlatten.Size = new System.Drawing.Size(80, 28);
            this.btnCancelFlatten.TabIndex = 4;
            this.btnCancelFlatten.Text = "Cancel";
            this.btnCancelFlatten.Visible = false;
            this.btnCancelFlatten.Click += new EventHandler(this.btnCancelFlatten_Click);
            // 
            // grpCompressOptions
            // 
            this.grpCompressOptions.Location = new System.Drawing.Point(0, 0);
            this.grpCompressOptions.Name = "grpCompressOptions";
            this.grpCompressOptions.Size = new System.Drawing.Size(200, 100);
            this.grpCompressOptions.TabIndex = 0;
            this.grpCompressOptions.TabStop = false;
            // 
            // grpSegments
            // 
            this.grpSegments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.grpSegments.Controls.Add(this.lblSplitFolder);
            this.grpSegments.Controls.Add(this.txtSplitPdfs);
            this.grpSegments.Controls.Add(this.btnBrowseSplitPdfs);
            this.grpSegments.Controls.Add(this.lblSplitNote);
            this.grpSegments.Controls.Add(this.lblFinalSize);
            this.grpSegments.Controls.Add(this.lblSegmentsDisabled);
            this.grpSegments.Controls.Add(this.numFinalSizeMb);
            this.grpSegments.Controls.Add(this.lblMb);
            this.grpSegments.Controls.Add(this.lblMaxPages);
            this.grpSegments.Controls.Add(this.numMaxPages);
            this.grpSegments.Controls.Add(this.btnCreateSegments);
            this.grpSegments.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.grpSegments.Location = new System.Drawing.Point(18, 428);
            this.grpSegments.Name = "grpSegments";
            this.grpSegments.Padding = new Padding(10);
            this.grpSegments.Size = new System.Drawing.Size(844, 165);
            this.grpSegments.TabIndex = 2;
            this.grpSegments.TabStop = false;
            this.grpSegments.Text = "  Create Size-Limited PDF Segments";
            // 
            // lblSplitFolder
            // 
            this.lblSplitFolder.AutoSize = true;
            this.lblSplitFolder.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lblSplitFolder.Location = new System.Drawing.Point(18, 24);
            this.lblSplitFolder.Name = "lblSplitFolder";
            this.lblSplitFolder.Size = new System.Drawing.Size(121, 20);
            this.lblSplitFolder.TabIndex = 0;
            this.lblSplitFolder.Text = "Split PDFs Folder";
            // 
            // txtSplitPdfs
            // 
            this.txtSplitPdfs.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSplitPdfs.Location = new System.Drawing.Point(140, 22);
            this.txtSplitPdfs.Name = "txtSplitPdfs";
            this.txtSplitPdfs.Size = new System.Drawing.Size(560, 29);
            this.txtSplitPdfs.TabIndex = 1;
            // 
            // btnBrowseSplitPdfs
            // 
            this.btnBrowseSplitPdfs.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnBrowseSplitPdfs.Location = new System.Drawing.Point(708, 20);
            this.btnBrowseSplitPdfs.Name = "btnBrowseSplitPdfs";
            this.btnBrowseSplitPdfs.Size = new System.Drawing.Size(100, 28);
            this.btnBrowseSplitPdfs.TabIndex = 2;
            this.btnBrowseSplitPdfs.Text = "Browse";
            this.btnBrowseSplitPdfs.UseVisualStyleBackColor = true;
            this.btnBrowseSplitPdfs.Click += new EventHandler(this.btnBrowseSplitPdfs_Click);
            // 
            // lblSplitNote
            // 
            this.lblSplitNote.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblSplitNote.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.lblSplitNote.ForeColor = System.Drawing.Color.Gray;
            this.lblSplitNote.Location = new System.Drawing.Point(140, 52);
            this.lblSplitNote.Name = "lblSplitNote";
            this.lblSplitNote.Size = new System.Drawing.Size(560, 28);
            this.lblSplitNote.TabIndex = 3;
            this.lblSplitNote.Text = "Already have split PDFs? Select the folder to merge them directly. The merged output will be saved in the destination folder.";
            // 
            // lblFinalSize
            // 
            this.lblFinalSize.AutoSize = true;
            this.lblFinalSize.Location = new System.Drawing.Point(18, 92);
            this.lblFinalSize.Name = "lblFinalSize";
            this.lblFinalSize.Size = new System.Drawing.Size(157, 23);
            this.lblFinalSize.TabIndex = 4;
            this.lblFinalSize.Text = "Final PDF size (MB):";
            // 
            // lblSegmentsDisabled
            // 
            this.lblSegmentsDisabled.AutoSize = true;
            this.lblSegmentsDisabled.ForeColor = System.Drawing.Color.Gray;
            this.lblSegmentsDisabled.Location = new System.Drawing.Point(18, 120);
            this.lblSegmentsDisabled.Name = "lblSegmentsDisabled";
            this.lblSegmentsDisabled.Size = new System.Drawing.Size(239, 23);
            this.lblSegmentsDisabled.TabIndex = 4;
            this.lblSegmentsDisabled.Text = "Feature not enabled in license";
            this.lblSegmentsDisabled.Visible = false;
            // 
            // numFinalSizeMb
            // 
            this.numFinalSizeMb.Location = new System.Drawing.Point(180, 90);
            this.numFinalSizeMb.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.numFinalSizeMb.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numFinalSizeMb.Name = "numFinalSizeMb";
            this.numFinalSizeMb.Size = new System.Drawing.Size(80, 29);
            this.numFinalSizeMb.TabIndex = 5;
            this.numFinalSizeMb.Value = new decimal(new int[] { 400, 0, 0, 0 });
            // 
            // lblMb
            // 
            this.lblMb.AutoSize = true;
            this.lblMb.Location = new System.Drawing.Point(264, 92);
            this.lblMb.Name = "lblMb";
            this.lblMb.Size = new System.Drawing.Size(35, 23);
            this.lblMb.TabIndex = 6;
            this.lblMb.Text = "MB";
            // 
            // lblMaxPages
            // 
            this.lblMaxPages.AutoSize = true;
            this.lblMaxPages.Location = new System.Drawing.Point(360, 92);
            this.lblMaxPages.Name = "lblMaxPages";
            this.lblMaxPages.Size = new System.Drawing.Size(150, 23);
            this.lblMaxPages.TabIndex = 7;
            this.lblMaxPages.Text = "Max pages in PDF:";
            // 
            // numMaxPages
            // 
            this.numMaxPages.Location = new System.Drawing.Point(490, 90);
            this.numMaxPages.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.numMaxPages.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numMaxPages.Name = "numMaxPages";
            this.numMaxPages.Size = new System.Drawing.Size(80, 29);
            this.numMaxPages.TabIndex = 8;
            this.numMaxPages.Value = new decimal(new int[] { 100, 0, 0, 0 });
            // 
            // btnCreateSegments
            // 
            this.btnCreateSegments.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnCreateSegments.BackColor = System.Drawing.Color.FromArgb(41, 128, 185);
            this.btnCreateSegments.FlatStyle = FlatStyle.Flat;
            this.btnCreateSegments.ForeColor = System.Drawing.Color.White;
            this.btnCreateSegments.Location = new System.Drawing.Point(18, 128);
            this.btnCreateSegments.Name = "btnCreateSegments";
            this.btnCreateSegments.Size = new System.Drawing.Size(200, 34);
            this.btnCreateSegments.TabIndex = 9;
            this.btnCreateSegments.Text = "Create PDF Segments";
            this.btnCreateSegments.UseVisualStyleBackColor = false;
            this.btnCreateSegments.Click += new EventHandler(this.btnCreateSegments_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip.Items.AddRange(new ToolStripItem[] { this.toolStripProgressBar, this.toolStripStatusLabel });
            this.statusStrip.Location = new System.Drawing.Point(0, 596);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(880, 24);
            this.statusStrip.TabIndex = 3;
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(300, 16);
            this.toolStripProgressBar.Click += new EventHandler(this.toolStripProgressBar_Click);
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 18);
            // 
            // grpCompressAction
            // 
            this.grpCompressAction.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.grpCompressAction.Controls.Add(this.lblCompressDesc);
            this.grpCompressAction.Controls.Add(this.btnCompress);
            this.grpCompressAction.Controls.Add(this.btnPauseCompress);
            this.grpCompressAction.Controls.Add(this.btnResumeCompress);
            this.grpCompressAction.Controls.Add(this.lblDpi);
            this.grpCompressAction.Controls.Add(this.numDpi);
            this.grpCompressAction.Controls.Add(this.lblImageQuality);
            this.grpCompressAction.Controls.Add(this.lblColor);
            this.grpCompressAction.Controls.Add(this.cmbColor);
            this.grpCompressAction.Font = new System.Drawing.Font("Segoe UI", 9.75F);
            this.grpCompressAction.Location = new System.Drawing.Point(0, 115);
            this.grpCompressAction.Name = "grpCompressAction";
            this.grpCompressAction.Padding = new Padding(10);
            this.grpCompressAction.Size = new System.Drawing.Size(844, 120);
            this.grpCompressAction.TabIndex = 2;
            this.grpCompressAction.TabStop = false;
            this.grpCompressAction.Text = "  Compress / Optimize PDFs";
            this.grpCompressAction.Enter += new EventHandler(this.grpCompressAction_Enter);
            // 
            // lblCompressDesc
            // 
            this.lblCompressDesc.AutoSize = true;
            this.lblCompressDesc.Location = new System.Drawing.Point(18, 30);
            this.lblCompressDesc.Name = "lblCompressDesc";
            this.lblCompressDesc.Size = new System.Drawing.Size(374, 23);
            this.lblCompressDesc.TabIndex = 0;
            this.lblCompressDesc.Text = "Reduces file size with minimal impact on quality";
            // 
            // btnCompress
            // 
            this.btnCompress.BackColor = System.Drawing.Color.FromArgb(46, 204, 113);
            this.btnCompress.FlatStyle = FlatStyle.Flat;
            this.btnCompress.ForeColor = System.Drawing.Color.White;
            this.btnCompress.Location = new System.Drawing.Point(18, 68);
            this.btnCompress.Name = "btnCompress";
            this.btnCompress.Size = new System.Drawing.Size(160, 36);
            this.btnCompress.TabIndex = 1;
            this.btnCompress.Text = "Compress PDFs";
            this.btnCompress.UseVisualStyleBackColor = false;
            this.btnCompress.Click += new EventHandler(this.btnCompress_Click);
            // 
            // btnPauseCompress
            // 
            this.btnPauseCompress.FlatStyle = FlatStyle.Flat;
            this.btnPauseCompress.Location = new System.Drawing.Point(200, 68);
            this.btnPauseCompress.Name = "btnPauseCompress";
            this.btnPauseCompress.Size = new System.Drawing.Size(80, 28);
            this.btnPauseCompress.TabIndex = 2;
            this.btnPauseCompress.Text = "Pause";
            this.btnPauseCompress.Visible = false;
            this.btnPauseCompress.Click += new EventHandler(this.btnPauseCompress_Click);
            // 
            // btnResumeCompress
            // 
            this.btnResumeCompress.FlatStyle = FlatStyle.Flat;
            this.btnResumeCompress.Location = new System.Drawing.Point(290, 68);
            this.btnResumeCompress.Name = "btnResumeCompress";
            this.btnResumeCompress.Size = new System.Drawing.Size(80, 28);
            this.btnResumeCompress.TabIndex = 3;
            this.btnResumeCompress.Text = "Resume";
            this.btnResumeCompress.Visible = false;
            this.btnResumeCompress.Click += new EventHandler(this.btnResumeCompress_Click);
            // 
            // lblDpi
            // 
            this.lblDpi.AutoSize = true;
            this.lblDpi.Location = new System.Drawing.Point(448, 30);
            this.lblDpi.Name = "lblDpi";
            this.lblDpi.Size = new System.Drawing.Size(41, 23);
            this.lblDpi.TabIndex = 4;
            this.lblDpi.Text = "DPI:";
            // 
            // numDpi
            // 
            this.numDpi.Location = new System.Drawing.Point(500, 28);
            this.numDpi.Maximum = new decimal(new int[] { 2400, 0, 0, 0 });
            this.numDpi.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numDpi.Name = "numDpi";
            this.numDpi.Size = new System.Drawing.Size(80, 29);
            this.numDpi.TabIndex = 5;
            this.numDpi.Value = new decimal(new int[] { 120, 0, 0, 0 });
            // 
            // lblImageQuality
            // 
            this.lblImageQuality.AutoSize = true;
            this.lblImageQuality.Location = new System.Drawing.Point(590, 30);
            this.lblImageQuality.Name = "lblImageQuality";
            this.lblImageQuality.Size = new System.Drawing.Size(117, 23);
            this.lblImageQuality.TabIndex = 6;
            this.lblImageQuality.Text = "Image Quality";
            // 
            // lblColor
            // 
            this.lblColor.AutoSize = true;
            this.lblColor.Location = new System.Drawing.Point(448, 66);
            this.lblColor.Name = "lblColor";
            this.lblColor.Size = new System.Drawing.Size(55, 23);
            this.lblColor.TabIndex = 7;
            this.lblColor.Text = "Color:";
            // 
            // cmbColor
            // 
            this.cmbColor.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbColor.Items.AddRange(new object[] { "No Change", "Convert to Grayscale", "Convert to Monochrome" });
            this.cmbColor.Location = new System.Drawing.Point(500, 62);
            this.cmbColor.Name = "cmbColor";
            this.cmbColor.Size = new System.Drawing.Size(160, 29);
            this.cmbColor.TabIndex = 8;
            // 
            // pnlTopActions
            // 
            this.pnlTopActions.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlTopActions.Controls.Add(this.grpCompressAction);
            this.pnlTopActions.Location = new System.Drawing.Point(18, 190);
            this.pnlTopActions.Name = "pnlTopActions";
            this.pnlTopActions.Size = new System.Drawing.Size(844, 246);
            this.pnlTopActions.TabIndex = 1;
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(880, 620);
            this.Controls.Add(this.grpSegments);
            this.Controls.Add(this.grpFlatten);
            this.Controls.Add(this.grpExtractPages);
            this.Controls.Add(this.pnlTopActions);
            this.Controls.Add(this.lnkCheckUpdates);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.grpSourceOutput);
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            this.Text = string.Format("{0} - v{1}.{2}.{3}", assemblyName, version.Major, version.Minor, version.Build);
            this.Load += new EventHandler(this.MainForm_Load);
            this.grpSourceOutput.ResumeLayout(false);
            this.grpSourceOutput.PerformLayout();
            this.grpExtractPages.ResumeLayout(false);
            this.grpExtractPages.PerformLayout();
            this.grpFlatten.ResumeLayout(false);
            this.grpFlatten.PerformLayout();
            this.grpSegments.ResumeLayout(false);
            this.grpSegments.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numFinalSizeMb)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxPages)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.grpCompressAction.ResumeLayout(false);
            this.grpCompressAction.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDpi)).EndInit();
            this.pnlTopActions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
