using System;
using System.Windows.Forms;
using FSSupportDataCollector.ReportDetails;
using IxvaDor.Logging;
using Timer = System.Threading.Timer;

namespace IxvaDor.Forms
{
    public partial class ParentForm : Form
    {
        // Report manager to generate the report directory and files
        private readonly IReport m_report;

        /// <summary>
        /// InitializeComponent runs in OnLoad, not in the constructor, so FormContainer is null
        /// until the form has loaded. ShowForm must not be called before then.
        /// </summary>
        public ParentForm(IReport report)
        {
            m_report = report;
        }

        /// <summary>
        /// Function to start the logging session and generate the report directory structure.
        /// </summary>
        public void InitializeReport()
        {
            m_report.Initialize();
        }

        // OnLoad Event for Forms
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Initializing Forms for the Data Collector Tool
            InitializeComponent();

            // Showing Welcome Form
            ShowWelcomePage();
        }

        /// <summary>
        /// Function to display a form.
        /// </summary>
        /// <param name="form">Form object.</param>
        public void ShowForm(Form form)
        {
            // TopLevel must be false before the form is added to the panel, because a top-level
            // form cannot be added as a child control. It is shown after that: a page shown as a
            // top-level window first gets no TextChanged from typing under mono.
            form.Dock = DockStyle.Fill;
            form.TopLevel = false;
            form.TopMost = true;
            form.Show();
            form.BringToFront();
            // The panel holds only one page at a time, so the previous page is removed before the
            // new one is added, and disposed after that.
            Control[] previous = new Control[FormContainer.Controls.Count];
            FormContainer.Controls.CopyTo(previous, 0);
            FormContainer.Controls.Clear();
            FormContainer.Controls.Add(form);
            foreach (Control page in previous)
                page.Dispose();
            Activate();
        }

        /// <summary>
        /// Function to generate the report which will cause all the report logging to output.
        /// </summary>
        /// <param name="progress"></param>
        public void GenerateReport(IProgress<int> progress)
        {
            m_report.Generate(progress);
        }

        /// <summary>
        /// Function to stop the report logging session and close the app.
        /// </summary>
        public void CloseAppAndLoggingSession()
        {
            CloseLoggingSessionAndCopyToReport();
            Close();
        }

        /// <summary>
        /// Function to stop the report logging session and copy the log to the report directory.
        /// </summary>
        public void CloseLoggingSessionAndCopyToReport()
        {
            // The session is stopped first so it has finished writing the .etl file before that
            // file is copied.
            ContinuousLogging.StopLoggingSession();
            ContinuousLogging.CopyLog(m_report.ReportPath);
        }

        /// <summary>
        /// Function to generate the upload error file to the report.
        /// </summary>
        /// <param name="errorMessage">Error message of the exception.</param>
        public void WriteErrorFileToReport(string errorMessage)
        {
            m_report.WriteUploadErrorFile(errorMessage);
        }

        /// <summary>
        /// Function to get the report directory path.
        /// </summary>
        /// <returns></returns>
        public string GetReportPath()
		{
			return m_report.ReportPath;
		}

        // Function to display the welcome page
        private void ShowWelcomePage() { ShowForm(new WelcomeForm(this)); }
    }
}
