using System.ComponentModel;
using System.Windows.Forms;
using LocalizerDotNetWinForms;

namespace IxvaDor.Forms
{
    partial class UploadingReportForm
    {
        private IContainer components = null;

        private ProgressBar ProgressBar;
        private Button CancelUploadingReportButton;
        private Label UploadingReportMessage;

        private LocalizerComponent localizerComponent1;
        private BackgroundWorker uploadThread;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(UploadingReportForm));
            this.localizerComponent1 = new LocalizerComponent();
            this.ProgressBar = new ProgressBar();
            this.CancelUploadingReportButton = new Button();
            this.UploadingReportMessage = new Label();
            this.uploadThread = new BackgroundWorker();
            this.SuspendLayout();

            LocalizerComponent.GetResourceManager(typeof(UploadingReportForm), ref resources);

            // ProgressBar
            this.ProgressBar.AccessibleRole = AccessibleRole.ProgressBar;
            resources.ApplyResources(this.ProgressBar, "ProgressBar");
            this.ProgressBar.Name = "ProgressBar";

            // CancelUploadingReportButton
            resources.ApplyResources(this.CancelUploadingReportButton, "CancelUploadingReportButton");
            this.CancelUploadingReportButton.AccessibleRole = AccessibleRole.PushButton;
            this.CancelUploadingReportButton.DialogResult = DialogResult.Cancel;
            this.CancelUploadingReportButton.Name = "CancelUploadingReportButton";
            this.CancelUploadingReportButton.UseVisualStyleBackColor = true;
            this.CancelUploadingReportButton.Click += new System.EventHandler(this.CancelButton_Click);

            // UploadingReportMessage
            this.UploadingReportMessage.AccessibleRole = AccessibleRole.StaticText;
            resources.ApplyResources(this.UploadingReportMessage, "UploadingReportMessage");
            this.UploadingReportMessage.Name = "UploadingReportMessage";

            // uploadThread
            this.uploadThread.WorkerSupportsCancellation = true;

            // Accessible Properties
            AccessibleDescription = UploadingReportMessage.Text;

            // UploadingReportForm
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.CancelUploadingReportButton;
            this.Controls.Add(this.UploadingReportMessage);
            this.Controls.Add(this.ProgressBar);
            this.Controls.Add(this.CancelUploadingReportButton);
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "UploadingReportForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
