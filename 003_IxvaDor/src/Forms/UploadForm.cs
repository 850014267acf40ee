using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using IxvaDor.Localizing;
using LocalizerDotNetAPI;

namespace IxvaDor.Forms
{
    /// <summary>
    /// User screen that notifies the user that the
    /// report has been successfuly generated and
    /// gives them the option to upload the log.
    /// </summary>
    public partial class UploadForm : Form
    {
        /// <summary>
        /// Reference to <see cref="ParentForm"/> that will
        /// appropriately be swapped with a new control <see cref="Form"/>.
        /// </summary>
        private readonly ParentForm m_parent;

        /// <summary>The privacy policy webpage.</summary>
        private const string m_fsPrivacyPolicyWebpage = "https://www.vendor.example/privacy-policy?=";

        /// <summary>
        /// The key handlers are attached after InitializeComponent, because the link controls do
        /// not exist before it.
        /// </summary>
        public UploadForm(ParentForm parent)
        {
            m_parent = parent;

            InitializeComponent();
            LocalizeAccessibleProperties();

            PrivacyPolicyLink.KeyPress += PrivacyPolicyLink_KeyPressed;
            ViewReportLink.KeyPress += ViewReportLink_KeyPressed;
        }

        /// <summary>
        /// Localize the accessible name and description of our buttons.
        /// </summary>
        public void LocalizeAccessibleProperties()
        {
            // The names are copied from the localized button text, so they follow the applied
            // language.
            UploadButton.AccessibleName = UploadButton.Text;
            UploadButton.AccessibleDescription = UploadButton.Text;

            CancelUploadButton.AccessibleName = CancelUploadButton.Text;
            CancelUploadButton.AccessibleDescription = CancelUploadButton.Text;
        }

        /// <summary>
        /// Shows the uploading form.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            // The e-mail text is passed as typed. The only check is the non-empty length enforced
            // by the text-changed handler.
            m_parent.ShowForm(new UploadingReportForm(m_parent, EmailTextBox.Text));
        }

        /// <summary>
        /// On-click listener for <see cref="ViewReportLink"/>.
        /// </summary>
        private void ViewReportLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowReportInExplorer();
        }

        /// <summary>
        /// Space also opens the link from the keyboard. Marking it handled keeps the key from being
        /// processed further.
        /// </summary>
        private void ViewReportLink_KeyPressed(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != ' ')
                return;

            ShowReportInExplorer();
            e.Handled = true;
        }

        /// <summary>
        /// On-click listener for <see cref="PrivacyPolicyLink"/>.
        /// </summary>
        private void PrivacyPolicyLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowPrivacyPolicyInBrowser();
        }

        /// <summary>
        /// Shows the privacy policy in browser.
        /// </summary>
        private static void ShowPrivacyPolicyInBrowser()
        {
            // The language code is appended after the trailing "?=" of the page address, for
            // example "enu".
            Process.Start(m_fsPrivacyPolicyWebpage + AppLocalization.ApplicationLanguage);
        }

        private void PrivacyPolicyLink_KeyPressed(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != ' ')
                return;

            ShowPrivacyPolicyInBrowser();
            e.Handled = true;
        }

        /// <summary>
        /// Cancels the upload.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Ends the application without uploading anything.
            m_parent.CloseAppAndLoggingSession();
        }

        /// <summary>
        /// On-change listener that disables the upload button
        /// when there is no data in <see cref="EmailTextBox"/>.
        /// </summary>
        private void EmailTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any non-empty text, including spaces only, enables the upload.
            UploadButton.Enabled = EmailTextBox.Text.Length != 0;
        }
        
        /// <summary>
        /// Open a Windows explorer window to where the report is located.
        /// </summary>
        private void ShowReportInExplorer()
        {
            var reportPath = m_parent.GetReportPath();
            // A missing report folder is silently ignored.
            if (!Directory.Exists(reportPath))
                return;

            Process.Start(new ProcessStartInfo
            {
                Arguments = reportPath,
                FileName = "explorer.exe"
            });
        }
    }
}
