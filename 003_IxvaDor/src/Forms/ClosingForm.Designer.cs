using LocalizerDotNetWinForms;
using System.Windows.Forms;
using static System.Windows.Forms.AccessibleRole;

namespace IxvaDor.Forms
{
    partial class ClosingForm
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ClosingForm));
            localizerComponent1 = new LocalizerComponent();
            ClosingMessage = new System.Windows.Forms.Label();
            CloseButton = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // localizerComponent1
            //
            LocalizerComponent.GetResourceManager(typeof(ClosingForm), ref resources);
            //
            // ClosingMessage
            //
            ClosingMessage.AccessibleRole = StaticText;
            resources.ApplyResources(ClosingMessage, "ClosingMessage");
            ClosingMessage.Name = "ClosingMessage";
            //
            // CloseButton
            //
            resources.ApplyResources(CloseButton, "CloseButton");
            CloseButton.AccessibleRole = PushButton;
            CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            CloseButton.Name = "CloseButton";
            CloseButton.UseVisualStyleBackColor = true;
            CloseButton.Click += CloseButton_Click;
            //
            // ClosingForm
            //
            AccessibleDescription = ClosingMessage.Text;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = CloseButton;
            Controls.Add(CloseButton);
            Controls.Add(ClosingMessage);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            KeyPreview = true;
            Name = "ClosingForm";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label ClosingMessage;
        private Button CloseButton;
        private LocalizerComponent localizerComponent1;
    }
}
