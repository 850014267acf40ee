using System.ComponentModel;
using System.Windows.Forms;
using LocalizerDotNetWinForms;

namespace IxvaDor.Forms
{
    partial class WelcomeForm
    {
        private IContainer components = null;

        private Button ContinueButton;
        private Button ExitButton;
        private Label WelcomeMessage;

        private LocalizerComponent localizerComponent1;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WelcomeForm));
            this.localizerComponent1 = new LocalizerComponent();
            this.WelcomeMessage = new Label();
            this.ContinueButton = new Button();
            this.ExitButton = new Button();
            this.SuspendLayout();

            LocalizerComponent.GetResourceManager(typeof(WelcomeForm), ref resources);

            // WelcomeMessage
            resources.ApplyResources(this.WelcomeMessage, "WelcomeMessage");
            this.WelcomeMessage.AccessibleRole = AccessibleRole.StaticText;
            this.WelcomeMessage.Name = "WelcomeMessage";

            // ContinueButton
            resources.ApplyResources(this.ContinueButton, "ContinueButton");
            this.ContinueButton.AccessibleRole = AccessibleRole.PushButton;
            this.ContinueButton.BackColor = System.Drawing.SystemColors.Control;
            this.ContinueButton.DialogResult = DialogResult.OK;
            this.ContinueButton.Name = "ContinueButton";
            this.ContinueButton.UseVisualStyleBackColor = true;
            this.ContinueButton.Click += new System.EventHandler(this.ContinueButton_Click);
            
            // ExitButton
            resources.ApplyResources(this.ExitButton, "ExitButton");
            this.ExitButton.AccessibleRole = AccessibleRole.PushButton;
            this.ExitButton.BackColor = System.Drawing.SystemColors.Control;
            this.ExitButton.DialogResult = DialogResult.Cancel;
            this.ExitButton.Name = "ExitButton";
            this.ExitButton.UseVisualStyleBackColor = true;
            this.ExitButton.Click += new System.EventHandler(this.ExitButton_Click);
            
            // Accessible Properties
            this.AcceptButton = this.ContinueButton;
            AccessibleDescription = WelcomeMessage.Text;
            
            // WelcomeForm
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.ExitButton;
            this.Controls.Add(this.WelcomeMessage);
            this.Controls.Add(this.ExitButton);
            this.Controls.Add(this.ContinueButton);
            this.FormBorderStyle = FormBorderStyle.None;
            this.KeyPreview = true;
            this.Name = "WelcomeForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
