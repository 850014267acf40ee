using LocalizerDotNetWinForms;
using System.Drawing;
using System.Windows.Forms;
using static System.Windows.Forms.AccessibleRole;
using static System.Windows.Forms.DialogResult;

namespace IxvaDor.Forms
{
    partial class UploadForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadForm));
            localizerComponent1 = new LocalizerComponent();
            EmailTextBox = new System.Windows.Forms.TextBox();
            ViewReportLink = new System.Windows.Forms.LinkLabel();
            PrivacyPolicyLink = new System.Windows.Forms.LinkLabel();
            UploadButton = new System.Windows.Forms.Button();
            UploadMessage = new System.Windows.Forms.Label();
            NameIdentifier = new System.Windows.Forms.Label();
            CancelUploadButton = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // localizerComponent1
            // 
            LocalizerComponent.GetResourceManager(typeof(UploadForm), ref resources);
            //
            // EmailTextBox
            //
            EmailTextBox.BackColor = SystemColors.Window;
            resources.ApplyResources(EmailTextBox, "EmailTextBox");
            EmailTextBox.ForeColor = SystemColors.ControlText;
            EmailTextBox.Name = "EmailTextBox";
            EmailTextBox.TextChanged += EmailTextBox_TextChanged;
            //
            // ViewReportLink
            //
            resources.ApplyResources(ViewReportLink, "ViewReportLink");
            ViewReportLink.Name = "ViewReportLink";
            ViewReportLink.TabStop = true;
            ViewReportLink.LinkClicked += ViewReportLink_LinkClicked;
            //
            // PrivacyPolicyLink
            //
            resources.ApplyResources(PrivacyPolicyLink, "PrivacyPolicyLink");
            PrivacyPolicyLink.Name = "PrivacyPolicyLink";
            PrivacyPolicyLink.TabStop = true;
            PrivacyPolicyLink.LinkClicked += PrivacyPolicyLink_LinkClicked;
            //
            // UploadButton
            //
            resources.ApplyResources(UploadButton, "UploadButton");
            UploadButton.AccessibleRole = PushButton;
            UploadButton.DialogResult = OK;
            UploadButton.Name = "UploadButton";
            UploadButton.UseVisualStyleBackColor = true;
            UploadButton.Click += UploadButton_Click;
            //
            // UploadMessage
            //
            UploadMessage.AccessibleRole = StaticText;
            resources.ApplyResources(UploadMessage, "UploadMessage");
            UploadMessage.Name = "UploadMessage";
            //
            // NameIdentifier
            //
            NameIdentifier.AccessibleRole = StaticText;
            resources.ApplyResources(NameIdentifier, "NameIdentifier");
            NameIdentifier.Name = "NameIdentifier";
            //
            // CancelUploadButton
            //
            resources.ApplyResources(CancelUploadButton, "CancelUploadButton");
            CancelUploadButton.AccessibleRole = PushButton;
            CancelUploadButton.DialogResult = Cancel;
            CancelUploadButton.Name = "CancelUploadButton";
            CancelUploadButton.UseVisualStyleBackColor = true;
            CancelUploadButton.Click += CancelButton_Click;
            //
            // UploadForm
            //
            AccessibleDescription = UploadMessage.Text;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            CancelButton = CancelUploadButton;
            Controls.Add(CancelUploadButton);
            Controls.Add(NameIdentifier);
            Controls.Add(UploadMessage);
            Controls.Add(UploadButton);
            Controls.Add(PrivacyPolicyLink);
            Controls.Add(ViewReportLink);
            Controls.Add(EmailTextBox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            KeyPreview = true;
            Name = "UploadForm";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TextBox EmailTextBox;
        private LinkLabel ViewReportLink;
        private LinkLabel PrivacyPolicyLink;
        private Button UploadButton;
        private Label UploadMessage;
        private Label NameIdentifier;
        private Button CancelUploadButton;
        private LocalizerComponent localizerComponent1;
    }
}
