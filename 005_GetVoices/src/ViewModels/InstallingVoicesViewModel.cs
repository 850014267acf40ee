/*
 * Drives the install progress view. On load it downloads and then installs the voices in Voices,
 * and it reports progress through StatusText, PercentComplete and IsInstalling. Whatever the
 * outcome, it asks the view to close at the end. A WebClient owned by the instance feeds download
 * progress. Cancel sets a flag that the install loop checks between installers and also cancels
 * the web client. Each installer runs off the UI thread, and the first nonzero status ends the
 * loop. Succeeded and the voices-changed notification fire only when every step completes, and
 * errors are logged and sent to RequestShowError.
 */
using GetVoices.Models;
using GetVoices.ViewModels.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;

using static GetVoices.Localization.Localizer;
using Logging = FSLogging.Logging;

namespace GetVoices.ViewModels
{
    internal partial class InstallingVoicesViewModel : ViewModelBase
    {
        public InstallingVoicesViewModel()
        {
            // Subscribes once in the constructor so that every download made through m_webClient
            // updates the progress properties.
            m_webClient.DownloadProgressChanged += OnDownloadProgressChanged;

            // The command stays enabled until the first cancel. RelayCommand re-evaluates
            // CanCancel on WPF's requery triggers.
            CancelCommand = new RelayCommand(param => Cancel(), param => CanCancel);
        }

        public ICommand CancelCommand { get; }

        public bool IsInstalling
        {
            get => m_isInstalling;
            set => SetProperty(ref m_isInstalling, value, nameof(IsInstalling));
        }

        public int PercentComplete
        {
            get => m_percentComplete;
            set => SetProperty(ref m_percentComplete, value, nameof(PercentComplete));
        }

        public string StatusText
        {
            get => m_statusText;
            set => SetProperty(ref m_statusText, value, nameof(StatusText));
        }

        public List<VoiceInstallOption> Voices { get; } = new List<VoiceInstallOption>();

        /// <summary>
        /// The close request at the end runs on every path: empty Voices, download failure, install
        /// failure, cancellation or an exception.
        /// </summary>
        public async void OnLoaded()
        {
            if (Voices.Count > 0)
            {
                try
                {
                    // Shows the first voice's name before any download progress arrives.
                    StatusText = String.Format(DownloadStatusFormat, Voices[0].VoiceName);
                    using (VoiceInstaller voiceInstaller = new VoiceInstaller())
                    {
                        bool haveVoicesDownloaded = await DownloadVoices();
                        if (haveVoicesDownloaded)
                        {
                            // Succeeded fires only when both the download step and the install
                            // step return true.
                            if (await InstallVoices(voiceInstaller))
                            {
                                Succeeded?.Invoke(this, EventArgs.Empty);
                                ProductHelper.NotifyVoicesChanged();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.FSLogError(Logger.General, ex);

                    RaiseRequestShowError(
                        new RequestShowErrorEventArgs(GenericErrorTitle, GenericError));
                }
            }

            RaiseRequestClose();
        }

        public void OnUnloaded()
        {
            // Cancels before disposing, so any pending download is cancelled before the client
            // goes away.
            Cancel();
            m_webClient.Dispose();
        }

        private static readonly string DownloadErrorFormat = Localize("An error has occurred while downloading the {0} voice. Check your Internet connection and try again. If the problem persists, contact technical support for assistance.");
        private static readonly string DownloadErrorTitle = Localize("Download Error");
        private static readonly string DownloadStatusFormat = Localize("Downloading {0}");

        private static readonly string ErrorCodeFormat = Localize("\n\nError Code:  {0}");

        private static readonly string GenericError = Localize("An error has occurred and installation could not continue. Please try again later. If the problem persists, contact technical support for assistance.");
        private static readonly string GenericErrorTitle = Localize("Error");

        private static readonly string InstallErrorFormat = Localize("An error has occurred while installing the {0} voice. Please try again later. If the problem persists, contact technical support for assistance.");
        private static readonly string InstallErrorTitle = Localize("Install Error");
        private static readonly string InstallStatusFormat = Localize("Installing {0}");

        private bool CanCancel => !m_canceled;

        private void Cancel()
        {
            // The flag is never reset, so a canceled instance stays canceled. An installer that is
            // already running finishes, and later installers are skipped.
            m_canceled = true;
            m_webClient.CancelAsync();
        }

        private async Task<bool> InstallVoices(VoiceInstaller voiceInstaller)
        {
            // An empty installer list counts as failure, so Succeeded is not raised.
            if (m_installers.Count == 0)
            {
                Logging.FSLogError(Logger.General, "Empty list of installers.");
                return false;
            }

            IsInstalling = true;

            int numInstalled = 0;
            try
            {
                foreach (Installer installer in m_installers)
                {
                    // Breaking here leaves numInstalled below the installer count, which makes the
                    // method return false.
                    if (m_canceled) break;

                    Logging.FSLogInformation(Logger.General, "Installing voice {0}. Installer = {1}", installer.Name, installer.Path);

                    StatusText = string.Format(InstallStatusFormat, installer.Name);

                    // Task.Run keeps the UI responsive during the install. The await resumes on
                    // the calling context before StatusText is set again.
                    var installStatus = await Task.Run(() => voiceInstaller.InstallVoice(installer.Path));
                    // Any nonzero status counts as failure. The error message appends the numeric
                    // code, and the remaining installers are skipped.
                    if (installStatus != 0)
                    {
                        string error = string.Format(InstallErrorFormat, installer.Name) + string.Format(ErrorCodeFormat, installStatus);
                        RaiseRequestShowError(
                            new RequestShowErrorEventArgs(InstallErrorTitle, error));
                        break;
                    }
                    ++numInstalled;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown; the short count makes the result false, so
                // Succeeded does not fire.
                Logging.FSLogError(Logger.General, "An error occurred while installing a voice.");
                Logging.FSLogError(Logger.General, ex);
                RaiseRequestShowError(new RequestShowErrorEventArgs(GenericErrorTitle, GenericError));
            }

            // Reset after the try/catch, so the flag is cleared whether the loop completed, broke
            // early or threw.
            IsInstalling = false;

            // For example, with three installers where the second returns a nonzero status,
            // numInstalled is 1, and 1 != 3 gives false.
            return numInstalled == m_installers.Count;
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Each progress report sets the percentage and re-formats the status with
            // m_currentVoice.
            Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                PercentComplete = e.ProgressPercentage;
                StatusText = string.Format(DownloadStatusFormat, m_currentVoice);
            }));
        }

        /// <summary>
        /// Declared as a public delegate field rather than an event. Listeners attach with +=, and
        /// OnLoaded invokes it after a full success.
        /// </summary>
        public EventHandler Succeeded;
        /// <summary>
        /// Pairs a display name used in status and error text with the installer path passed to
        /// VoiceInstaller.InstallVoice.
        /// </summary>
        private class Installer
        {
            public string Name { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Shared between Cancel, CanCancel and the install loop.
        /// </summary>
        private bool m_canceled = false;
        private string m_currentVoice;
        private List<Installer> m_installers = new List<Installer>();
        private bool m_isInstalling = false;
        private int m_percentComplete;
        private string m_statusText;
        private WebClient m_webClient = new WebClient();
    }
}
