using System.ComponentModel;
using System.Windows.Forms;
using LocalizerDotNetWinForms;

namespace IxvaDor.Forms
{
    partial class ParentForm
    {
        private IContainer components = null;

        private Panel FormContainer;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ParentForm));
            this.FormContainer = new Panel();
            this.SuspendLayout();

            // FormContainer
            this.FormContainer.CausesValidation = false;
            this.FormContainer.Location = new System.Drawing.Point(-1, 0);
            this.FormContainer.Name = "FormContainer";
            this.FormContainer.Size = new System.Drawing.Size(430, 238);
            this.FormContainer.TabIndex = 0;

            // ParentForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(430, 239);
            this.Controls.Add(this.FormContainer);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ParentForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "NordaVo Support Tool";
            this.ResumeLayout(false);
        }
    }
}
