using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ExtractGARLALIO
{
    /// <summary>
    /// Offers a newer version: Download opens its address, Skip this version remembers it (not
    /// offered for a mandatory update), Later just closes.
    /// </summary>
    public class UpdateForm : Form
    {
        private readonly UpdateResult _result;
        private Label lblTitle;
        private TextBox txtNotes;
        private Button btnDownload;
        private Button btnSkip;
        private Button btnLater;

        public UpdateForm(UpdateResult result)
        {
            _result = result;
            InitializeComponent();
            lblTitle.Text = result.Mandatory
                ? $"A required update, version {result.LatestVersion}, is available."
                : $"Version {result.LatestVersion} is available.";
            txtNotes.Text = result.Notes ?? string.Empty;
            btnSkip.Visible = !result.Mandatory;
        }

        private void btnDownload_Click(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(_result.DownloadUrl)) Process.Start(_result.DownloadUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Unable to open the download page: " + ex.Message, "Update", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Close();
        }

        private void btnSkip_Click(object sender, EventArgs e)
        {
            try { UpdatePreference.SkipVersion(_result.LatestVersion); } catch { }
            Close();
        }

        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.txtNotes = new TextBox();
            this.btnDownload = new Button();
            this.btnSkip = new Button();
            this.btnLater = new Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new Font("Segoe UI", 10F, FontStyle.Bold);
            this.lblTitle.Location = new Point(16, 14);
            this.lblTitle.Size = new Size(448, 24);
            // 
            // txtNotes
            // 
            this.txtNotes.Font = new Font("Segoe UI", 9F);
            this.txtNotes.Location = new Point(16, 44);
            this.txtNotes.Multiline = true;
            this.txtNotes.ReadOnly = true;
            this.txtNotes.ScrollBars = ScrollBars.Vertical;
            this.txtNotes.Size = new Size(448, 120);
            this.txtNotes.TabStop = false;
            // 
            // btnDownload
            // 
            this.btnDownload.FlatStyle = FlatStyle.Flat;
            this.btnDownload.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
            this.btnDownload.Location = new Point(16, 176);
            this.btnDownload.Size = new Size(120, 32);
            this.btnDownload.Text = "Download";
            this.btnDownload.Click += new EventHandler(this.btnDownload_Click);
            // 
            // btnSkip
            // 
            this.btnSkip.FlatStyle = FlatStyle.Flat;
            this.btnSkip.Font = new Font("Segoe UI", 9.75F);
            this.btnSkip.Location = new Point(224, 176);
            this.btnSkip.Size = new Size(140, 32);
            this.btnSkip.Text = "Skip this version";
            this.btnSkip.Click += new EventHandler(this.btnSkip_Click);
            // 
            // btnLater
            // 
            this.btnLater.DialogResult = DialogResult.Cancel;
            this.btnLater.FlatStyle = FlatStyle.Flat;
            this.btnLater.Font = new Font("Segoe UI", 9.75F);
            this.btnLater.Location = new Point(372, 176);
            this.btnLater.Size = new Size(92, 32);
            this.btnLater.Text = "Later";
            // 
            // UpdateForm
            // 
            this.CancelButton = this.btnLater;
            this.ClientSize = new Size(480, 224);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.txtNotes);
            this.Controls.Add(this.btnDownload);
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.btnLater);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Update Available";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
