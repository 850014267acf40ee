using System;
using System.ComponentModel;
using System.Windows.Forms;
using FSLogging;
using IxvaDor.Localizing;
using LocalizerDotNetAPI;

namespace IxvaDor.Forms
{
    /// <summary>
    /// Responsible for a user screen that shows the
    /// progress of report collection.
    /// </summary>
    public partial class CollectionForm : Form
    {
        /// <summary>
        /// Reference to <see cref="ParentForm"/> that will
        /// appropriately be swapped with a new control <see cref="Form"/>.
        /// </summary>
        private readonly ParentForm m_parent;

        /// <summary>
        /// Used to report progress from <see cref="BackgroundWorker"/>
        /// back to the <see cref="ProgressBar"/>.
        /// </summary>
        private readonly Progress<int> m_progress;

        public CollectionForm(ParentForm parent)
        {
            m_parent = parent;
            // Created on the UI thread, so Progress<int> posts every report back to that thread.
            // This lets ReportProgressUpdate touch ProgressBar even though GenerateReport runs on
            // the worker thread.
            m_progress = new Progress<int>();

            InitializeComponent();
            LocalizeAccessibleProperties();
        }

        /// <summary>
        /// The handlers are wired before the worker starts, so no completion or progress event is
        /// missed. OnLoad runs once per form, so they are not attached twice.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Make sure helper methods are initialized before starting.
            InitializeCollectionThread();
            StartCollectionAsync();
        }

        /// <summary>
        /// Sets our custom accessibility properties for our buttons.
        /// </summary>
        public void LocalizeAccessibleProperties()
        {
            CancelCollectionButton.AccessibleName = CancelCollectionButton.Text;
            CancelCollectionButton.AccessibleDescription = CancelCollectionButton.Text;
        }

        /// <summary>
        /// Starts collecting the report on a background thread
        /// so that the UI rendering does not freeze.
        /// </summary>
        private void StartCollectionAsync()
        {
            collectionThread.RunWorkerAsync();
        }

        /// <summary>
        /// Initializes the event listeners for <see cref="collectionThread"/>.
        /// </summary>
        private void InitializeCollectionThread()
        {
            // Each handler must be attached only once, or every event would be handled repeatedly.
            collectionThread.DoWork += collectionThread_DoWork;
            collectionThread.RunWorkerCompleted += collectionThread_RunWorkerCompleted;
            m_progress.ProgressChanged += ReportProgressUpdate;
        }

        /// <summary>
        /// Switches the control <see cref="Form"/> in the
        /// <see cref="ParentForm"/> to the <see cref="UploadForm"/>.
        /// </summary>
        private void collectionThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the UI thread after DoWork returns, including after an error was caught
            // and reported there.
            if (e.Cancelled)
                CloseApplicationAndThreadSafely();

            m_parent.ShowForm(new UploadForm(m_parent));
        }

        /// <summary>
        /// Performs the task in another thread and calls
        /// progress on the <see cref="ReportProgressUpdate"/>.
        ///
        /// It also executes <see cref="ParentForm.GenerateReport"/>,
        /// which spawns the report generation process.
        /// </summary>
        private void collectionThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, and exceptions are caught here, so RunWorkerCompleted
            // never sees an error. Invoke marshals each dialog to the UI thread and blocks the
            // worker until the dialog closes.
            try
            {
                m_parent.InitializeReport();
                m_parent.GenerateReport(m_progress);
            }

            // Handle errors caused by missing access rights.
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                // This catch precedes the general one, so access errors get their own message.
                FSLogging.Logging.FSLogError(Logger.General, "Unable to generate report: {0}",
                    unauthorizedAccessException);
                Invoke(new MethodInvoker(UnauthorizedAccessExceptionDialog));
            }
            catch (Exception exception)
            {
                FSLogging.Logging.FSLogError(Logger.General, "Unable to generate report: {0}", exception);
                Invoke(new MethodInvoker(GeneralExceptionDialog));
            }
        }

        /// <summary>
        /// Provides the general message for fatal
        /// generation process errors.
        /// </summary>
        private void GeneralExceptionDialog()
        {
            MessageBox.Show(
                Localizer.Localize("An error has occurred generating the report, and this application must close..."),
                "Northwind Support Tool Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            CloseApplicationAndThreadSafely();
        }

        /// <summary>
        /// Provides the message for fatal
        /// generation process errors related to access.
        /// </summary>
        private void UnauthorizedAccessExceptionDialog()
        {
            MessageBox.Show(Localizer.Localize(
                    "An error has occurred generating the report, you may not have enough permissions and this application must close..."),
                "Northwind Support Tool Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            CloseApplicationAndThreadSafely();
        }

        /// <summary>
        /// Updates a report percentage to
        /// <see cref="ProgressBar"/>.
        /// </summary>
        private void ReportProgressUpdate(object sender, int progress)
        {
            // The value must lie between the bar's Minimum and Maximum, or the setter throws.
            ProgressBar.Value = progress;
        }

        /// <summary>
        /// Exits the thread gracefully whether
        /// the process has been completed or not.
        /// This is called when the cancel process
        /// confirmation has been expressed.
        /// </summary>
        private void CloseApplicationAndThreadSafely()
        {
            // The designer enables cancellation, so this branch always runs. CancelAsync only sets
            // CancellationPending and does not stop work that is already running.
            if (collectionThread.WorkerSupportsCancellation)
            {
                collectionThread.CancelAsync();
                collectionThread.Dispose();
            }

            // Invoke lets this run from any thread; on the UI thread it executes directly.
            m_parent.Invoke(new MethodInvoker(() => { m_parent.CloseAppAndLoggingSession(); }));
        }

        /// <summary>
        /// On-click listener for <see cref="CancelCollectionButton"/>.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            CancelCollectionConfirmation();
        }

        /// <summary>
        /// Confirmation dialog for whether to cancel
        /// the collection process.
        /// </summary>
        public void CancelCollectionConfirmation()
        {
            string messageString = "Are you sure you would like to cancel the collection process?";
            string localizedMessageString = Localizer.Localize(messageString);

            string titleString = "Cancel Collection";
            string localizedTitle = Localizer.Localize(titleString);

            // Answering No leaves the collection running.
            if (MessageBox.Show(localizedMessageString, localizedTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                DialogResult.Yes)
            {
                CloseApplicationAndThreadSafely();
            }
        }
    }
}
