using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ExtractGARLALIO
{
    /// <summary>
    /// Activation dialog shown at start while no valid licence is installed. It shows this
    /// machine's id, so a licence can be issued for it, and imports a .potf licence file.
    /// </summary>
    public class LicenseForm : Form
    {
        private Label lblIntro;
        private Label lblMachineId;
        private TextBox txtMachineId;
        private Button btnImport;
        private Button btnCancel;
        private Label lblStatus;

        public LicenseForm()
        {
            InitializeComponent();
            txtMachineId.Text = LicenseHelpers.GetMachineId();
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Title = "Select license file", Filter = "License files (*.potf)|*.potf|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                string error;
                // A rejected file shows its error and the dialog stays open for another try.
                if (!LicenseHelpers.ImportLicenseFile(dialog.FileName, out error))
                {
                    lblStatus.ForeColor = Color.Firebrick;
                    lblStatus.Text = error;
                    MessageBox.Show(this, "License import failed: " + error, "Activation", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                string licenseType;
                long expiresUtc;
                var info = "License activated.";
                if (LicenseHelpers.ExtractLicenseInfoFromContent(File.ReadAllText(dialog.FileName), out licenseType, out expiresUtc))
                {
                    var expires = expiresUtc > 0 ? DateTimeOffset.FromUnixTimeSeconds(expiresUtc).UtcDateTime.ToString("yyyy-MM-dd") : "never";
                    info += $"\nType: {licenseType ?? "unknown"}\nExpires: {expires}";
                }
                MessageBox.Show(this, info, "Activation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void InitializeComponent()
        {
            this.lblIntro = new Label();
            this.lblMachineId = new Label();
            this.txtMachineId = new TextBox();
            this.btnImport = new Button();
            this.btnCancel = new Button();
            this.lblStatus = new Label();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            this.lblIntro.Font = new Font("Segoe UI", 9.75F);
            this.lblIntro.Location = new Point(16, 14);
            this.lblIntro.Size = new Size(468, 40);
            this.lblIntro.Text = "This copy is not activated. Send the machine id below to get a license file, then import it.";
            // 
            // lblMachineId
            // 
            this.lblMachineId.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.lblMachineId.Location = new Point(16, 62);
            this.lblMachineId.Size = new Size(100, 20);
            this.lblMachineId.Text = "Machine ID";
            // 
            // txtMachineId
            // 
            this.txtMachineId.Font = new Font("Segoe UI", 9F);
            this.txtMachineId.Location = new Point(16, 84);
            this.txtMachineId.ReadOnly = true;
            this.txtMachineId.Size = new Size(468, 23);
            // 
            // lblStatus
            // 
            this.lblStatus.Font = new Font("Segoe UI", 9F);
            this.lblStatus.Location = new Point(16, 118);
            this.lblStatus.Size = new Size(468, 36);
            // 
            // btnImport
            // 
            this.btnImport.FlatStyle = FlatStyle.Flat;
            this.btnImport.Font = new Font("Segoe UI", 9.75F, FontStyle.Bold);
            this.btnImport.Location = new Point(230, 160);
            this.btnImport.Size = new Size(150, 32);
            this.btnImport.Text = "Import License...";
            this.btnImport.Click += new EventHandler(this.btnImport_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.Font = new Font("Segoe UI", 9.75F);
            this.btnCancel.Location = new Point(388, 160);
            this.btnCancel.Size = new Size(96, 32);
            this.btnCancel.Text = "Cancel";
            // 
            // LicenseForm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(500, 208);
            this.Controls.Add(this.lblIntro);
            this.Controls.Add(this.lblMachineId);
            this.Controls.Add(this.txtMachineId);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Activate";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
