using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LocalizerDotNetAPI;
using WebServices;

namespace IxvaDor.Forms
{
    public partial class UploadingReportForm : Form
    {
        private readonly ParentForm m_parent;
        private readonly WebClient m_webClient;
        private readonly StringBuilder m_urlBuilder;
        private readonly string m_emailIdentifier;
        private const string m_defaultUrl = "https://techsupport.nordavo.com/";
        private const string m_staticParams = "api/report/upload?email=";
        private string m_zipReportPath;

        /// <summary>
        /// The form starts zipping and uploading on its own when it loads, reporting under the
        /// given e-mail. The URL builder is only ever appended to, so the URL must be built once
        /// per instance.
        /// </summary>
        public UploadingReportForm(ParentForm parent, string emailIdentifier)
        {
            m_parent = parent;
            m_webClient = new WebClient();
            m_urlBuilder = new StringBuilder();
            m_emailIdentifier = emailIdentifier;

            // Windows Forms Form Designer Generated Method
            InitializeComponent();
            // Accessible Properties Localization
            LocalizeAccessibleProperties();
        }

        // On Form Load Event
        protected override void OnLoad(EventArgs e)
        {
            // Handlers are attached before the upload starts, so no progress or completion event
            // is raised before they exist.
            base.OnLoad(e);
            // Initialize Upload Thread
            InitializeUploadThread();
            // Initialize uploading events
            InitializeUploadingEvents();
            // Start Zipping and Uploading
            StartReportUpload();
        }

        // Accessible Name and Description Localization Method
        public void LocalizeAccessibleProperties()
        {
            // This must run after InitializeComponent, because the button text comes from the
            // localized resources applied there.
            CancelUploadingReportButton.AccessibleName = CancelUploadingReportButton.Text;
            CancelUploadingReportButton.AccessibleDescription = CancelUploadingReportButton.Text;
        }

        /// <summary>
        /// Initializes the thread in which the report will be zipped and uploaded.
        /// </summary>
        private void InitializeUploadThread()
        {
            // DoWork runs on a worker thread, so zipping and uploading never block the UI.
            // Anything they touch on a control must go through Invoke.
            uploadThread.DoWork += ZipAndUploadReport;
            uploadThread.RunWorkerCompleted += OnUploadThreadCompleted;
        }

        /// <summary>
        /// Initializes the event handlers for when the report is uploading and has completed.
        /// </summary>
        private void InitializeUploadingEvents()
        {
            // These handlers can run off the UI thread, because the upload is started from the
            // worker thread. Both handlers marshal to the UI.
            m_webClient.UploadProgressChanged += OnUploadProgressChanged;
            m_webClient.UploadFileCompleted += OnUploadFileCompleted;
        }

        /// <summary>
        /// Function to zip and upload the report.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZipAndUploadReport(object sender, DoWorkEventArgs e)
        {
            // Zip the report
            ZipReport();
            // Upload the report, unless zipping failed and the application is closing
            if (m_zipReportPath != null)
                UploadReport();
        }

        /// <summary>
        /// Function to be called when the upload thread has ended. Shows an error that it threw.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUploadThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                UploadingReportExceptionDialog(e.Error.Message);
        }

        /// <summary>
        /// Function to zip and upload the report.
        /// </summary>
        private void StartReportUpload()
        {
            // Close the logging session
            m_parent.CloseLoggingSessionAndCopyToReport();
            // Start the upload thread
            uploadThread.RunWorkerAsync();
        }

        /// <summary>
        /// Function that displays a message box, Stops the upload threads, and closes the form.
        /// </summary>
        private void UploadingReportExceptionDialog(string errorMessage)
        {
            string message = Localizer.Localize("An error has occurred while uploading the report, " +
                                                   "and this application must close.\n\nError Message: {0}");
            string caption = Localizer.Localize("NordaVo Support Tool Error");
            MessageBox.Show(string.Format(message, errorMessage), caption, MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            m_webClient.CancelAsync();
            uploadThread.CancelAsync();
            m_parent.Close();
        }

        /// <summary>
        /// Function to be called when uploading has completed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUploadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // This handler runs for failed uploads as well as successful ones. A cancelled upload
            // ends here too, once the user has closed the program.
            if (e.Cancelled)
                return;
            if (e.Error != null)
            {
                // Write the upload error file
                m_parent.WriteErrorFileToReport(e.Error.Message);
                Invoke(new Action(() => { UploadingReportExceptionDialog(e.Error.Message); }));
            }
            else
            {
                // Show the closing form
                m_parent.Invoke(new MethodInvoker(() => { m_parent.ShowForm(new ClosingForm(m_parent)); }));
            }
        }

        /// <summary>
        /// Function to be called when uploading is still in progress. Updates the loading bar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            ProgressBar.Invoke(new MethodInvoker(() => { ProgressBar.Value = e.ProgressPercentage; }));
        }

        // On Cancel Button Click Event
        private void CancelButton_Click(object sender, EventArgs e)
        {
            CancelUploadConfirmation();
        }

        /// <summary>
        /// Function that forces the uploading thread to stop, closes the form.
        /// </summary>
        private void CancelUpload()
        {
            m_webClient.CancelAsync();
            uploadThread.CancelAsync();
            m_parent.Close();
        }

        /// <summary>
        /// Function that asks the user if they want to cancel the upload process.
        /// </summary>
        private void CancelUploadConfirmation()
        {
            string message = Localizer.Localize("Are you sure you would like to cancel the upload process?");
            string caption = Localizer.Localize("Cancel Report Upload");
            DialogResult result =
                MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            // If the yes button was pressed ...
            if (result == DialogResult.Yes)
            {
                CancelUpload();
            }
        }

        /// <summary>
        /// Function that uploads the report.
        /// </summary>
        private void UploadReport()
        {
            // The email query value must be appended last, after the path.
            ConstructUrl();
            m_webClient.UploadFileAsync(new Uri(m_urlBuilder.ToString()), m_zipReportPath);
        }

        /// <summary>
        /// Function that Constructs the URL.
        /// </summary>
        private void ConstructUrl()
        {
            // This returns an empty string, never null, when no override is configured.
            string urlOverride = UrlHelper.GetUrlOverride("IxvaDor");

            if (string.IsNullOrEmpty(urlOverride))
            {
                m_urlBuilder.Append(m_defaultUrl);
            }
            else
            {
                m_urlBuilder.Append(urlOverride);
                m_urlBuilder.Append("/");
            }

            m_urlBuilder.Append(m_staticParams);
            m_urlBuilder.Append(Uri.EscapeDataString(m_emailIdentifier ?? string.Empty));
        }

        /// <summary>
        /// Function that zips the report.
        /// </summary>
        private void ZipReport()
        {
            try
            {
                // The zip is written to the temp folder, outside the report directory it
                // compresses, so it is not packed into itself.
                m_zipReportPath = Path.Combine(Path.GetTempPath(), "Report.zip");

                if (File.Exists(m_zipReportPath))
                {
                    // ZipFile.CreateFromDirectory throws if the target file already exists, so a
                    // zip left from an earlier run is removed first.
                    File.Delete(m_zipReportPath);
                }

                ZipFile.CreateFromDirectory(m_parent.GetReportPath(), m_zipReportPath);
            }
            catch (Exception err)
            {
                m_zipReportPath = null;
                m_parent.WriteErrorFileToReport(err.Message);
                // This catch block runs on the worker thread, so the dialog is marshalled to the
                // UI thread.
                Invoke(new MethodInvoker(ZippingReportExceptionDialog));
            }
        }

        /// <summary>
        /// Function that displays a message box and closes the form.
        /// </summary>
        private void ZippingReportExceptionDialog()
        {
            string message = Localizer.Localize("An error has occurred while zipping the report, " +
                                                   "and this application must close...");
            string caption = Localizer.Localize("NordaVo Support Tool Error");
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            m_parent.Close();
        }
    }
}
