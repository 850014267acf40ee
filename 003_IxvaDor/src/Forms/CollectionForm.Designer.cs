using IxvaDor.Logging;
using LocalizerDotNetWinForms;
using System.Windows.Forms;
using static System.Windows.Forms.AccessibleRole;
using static System.Windows.Forms.DialogResult;

namespace IxvaDor.Forms
{
    partial class CollectionForm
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
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(CollectionForm));
            localizerComponent1 = new LocalizerComponent();
            ProgressBar = new System.Windows.Forms.ProgressBar();
            collectionThread = new System.ComponentModel.BackgroundWorker();
            CollectionMessage = new System.Windows.Forms.Label();
            CancelCollectionButton = new System.Windows.Forms.Button();
            SuspendLayout();
            //
            // localizerComponent1
            // 
            LocalizerComponent.GetResourceManager(typeof(CollectionForm), ref resources);
            //
            // ProgressBar
            //
            ProgressBar.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            resources.ApplyResources(ProgressBar, "ProgressBar");
            ProgressBar.Name = "ProgressBar";
            //
            // collectionThread
            //
            collectionThread.WorkerReportsProgress = true;
            collectionThread.WorkerSupportsCancellation = true;
            //
            // CollectionMessage
            // 
            CollectionMessage.AccessibleRole = StaticText;
            resources.ApplyResources(CollectionMessage, "CollectionMessage");
            CollectionMessage.Name = "CollectionMessage";
            //
            // CancelCollectionButton
            //
            resources.ApplyResources(CancelCollectionButton, "CancelCollectionButton");
            CancelCollectionButton.AccessibleRole = PushButton;
            CancelCollectionButton.DialogResult = Cancel;
            CancelCollectionButton.Name = "CancelCollectionButton";
            CancelCollectionButton.UseVisualStyleBackColor = true;
            CancelCollectionButton.Click += CancelButton_Click;
            //
            // CollectionForm
            //
            AccessibleDescription = CollectionMessage.Text;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = CancelCollectionButton;
            Controls.Add(CancelCollectionButton);
            Controls.Add(CollectionMessage);
            Controls.Add(ProgressBar);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            KeyPreview = true;
            Name = "CollectionForm";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ProgressBar ProgressBar;
        private System.ComponentModel.BackgroundWorker collectionThread;
        private System.Windows.Forms.Label CollectionMessage;
        private System.Windows.Forms.Button CancelCollectionButton;
        private LocalizerComponent localizerComponent1;
    }
}
