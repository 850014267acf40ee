/*
 * Uninstalls the voices in Voices when the view loads, and reports progress through
 * IsUninstalling, PercentComplete and StatusText. Each voice is removed by product code on a
 * background task. A result of 0 or 3010 counts as removed, and 3010 also sets RestartRequired.
 * Any other result shows an error and stops the loop. Succeeded and the voices-changed
 * notification fire only when every voice is removed, and the view is always asked to close
 * afterward. Cancel only sets a flag that is checked between voices.
 */
using GetVoices.Models;
using GetVoices.ViewModels.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

using static GetVoices.Localization.Localizer;
using Logging = FSLogging.Logging;

namespace GetVoices.ViewModels
{
    internal class RemovingVoicesViewModel : ViewModelBase
    {
        public RemovingVoicesViewModel()
        {
            // The command stays enabled until the first cancel, after which CanCancel is false.
            CancelCommand = new RelayCommand(param => Cancel(), param => CanCancel);
        }

        public ICommand CancelCommand { get; }

        public bool IsUninstalling
        {
            get => m_isUninstalling;
            set => SetProperty(ref m_isUninstalling, value, nameof(IsUninstalling));
        }

        public int PercentComplete
        {
            get => m_percentComplete;
            set => SetProperty(ref m_percentComplete, value, nameof(PercentComplete));
        }

        /// <summary>
        /// A plain property with no change notification. It is set during the uninstall and is
        /// meant to be read after it finishes.
        /// </summary>
        public bool RestartRequired { get; set; } = false;

        public string StatusText
        {
            get => m_statusText;
            set => SetProperty(ref m_statusText, value, nameof(StatusText));
        }

        public List<VoiceUninstallOption> Voices { get; } = new List<VoiceUninstallOption>();

        public async void OnLoaded()
        {
            if (Voices.Count > 0)
            {
                try
                {
                    using (VoiceInstaller voiceInstaller = new VoiceInstaller())
                    {
                        // Any failure or cancellation skips Succeeded, but the close request below
                        // still runs.
                        if (await UninstallVoices(voiceInstaller))
                        {
                            Succeeded?.Invoke(this, EventArgs.Empty);
                            ProductHelper.NotifyVoicesChanged();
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

        private bool CanCancel => !m_canceled;

        private void Cancel()
        {
            // Does not interrupt the uninstall already in progress; the voices after it are
            // skipped.
            m_canceled = true;
        }

        private async Task<bool> UninstallVoices(VoiceInstaller voiceInstaller)
        {
            // An empty list counts as failure, so the caller does not raise Succeeded.
            if (Voices.Count == 0)
            {
                Logging.FSLogError(Logger.General, "Empty Voices list.");
                return false;
            }

            IsUninstalling = true;
            // Progress only ever jumps from 0 to 100; no step reports an intermediate value.
            PercentComplete = 0;

            int numRemoved = 0;
            try
            {
                foreach (VoiceUninstallOption voice in Voices)
                {
                    if (m_canceled) break;

                    // Copied to a local so that the background lambda captures this voice's code.
                    string productCode = voice.ProductCode;

                    Logging.FSLogInformation(Logger.General, "Uninstalling voice {0}. Product Code = {1}", voice.VoiceName, productCode);

                    StatusText = String.Format(UninstallStatusFormat, voice.VoiceName);

                    // Runs off the UI thread. After the await, the property updates happen back on
                    // the calling context.
                    int result = await Task.Run(() => voiceInstaller.UninstallVoice(productCode));
                    if (result == 0)
                    {
                        ++numRemoved;
                    }
                    else if (result == 3010)
                    {
                        RestartRequired = true;
                        ++numRemoved;
                    }
                    else
                    {
                        string error = String.Format(UninstallErrorFormat, voice.VoiceName) + String.Format(ErrorCodeFormat, result);
                        RaiseRequestShowError(
                            new RequestShowErrorEventArgs(UninstallErrorTitle, error));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.FSLogError(Logger.General, "An error occurred while uninstalling a voice.");
                Logging.FSLogError(Logger.General, ex);
            }

            IsUninstalling = false;
            PercentComplete = 100;

            // For example, with three voices returning 0, 3010 and 0, numRemoved is 3, so the
            // result is true and RestartRequired is set.
            return numRemoved == Voices.Count;
        }

        private static readonly string GenericError = Localize("An error has occurred and uninstallation could not continue. Please try again later. If the problem persists, contact technical support for assistance.");
        private static readonly string GenericErrorTitle = Localize("Error");

        private static readonly string UninstallErrorFormat = Localize("An error has occurred while uninstalling the {0} voice. Please try again later. If the problem persists, contact technical support for assistance.");
        private static readonly string UninstallErrorTitle = Localize("Uninstall Error");
        private static readonly string UninstallStatusFormat = Localize("Removing {0}");

        private static readonly string ErrorCodeFormat = Localize("\n\nError Code: {0}");

        /// <summary>
        /// A public delegate field rather than an event. OnLoaded invokes it only after every voice
        /// is removed.
        /// </summary>
        public EventHandler Succeeded;

        bool m_canceled = false;
        private bool m_isUninstalling = false;
        private int m_percentComplete = 0;
        private string m_statusText;
    }
}
