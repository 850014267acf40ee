using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

using GetVoices.ViewModels.Events;

using Logging = FSLogging.Logging;

namespace GetVoices.ViewModels
{
    internal partial class InstallingVoicesViewModel
    {
        /// <summary>
        /// Downloads each voice's installer into a new temporary folder and adds it to
        /// m_installers. Returns false when cancelled or when a download failed; a failure is shown
        /// with the HTTP status when the server answered.
        /// </summary>
        private async Task<bool> DownloadVoices()
        {
            string downloadFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(downloadFolder);
            m_installers.Clear();

            foreach (VoiceInstallOption voice in Voices)
            {
                if (m_canceled) return false;

                m_currentVoice = voice.VoiceName;
                PercentComplete = 0;
                StatusText = string.Format(DownloadStatusFormat, m_currentVoice);

                string path = null;
                try
                {
                    Uri uri = new Uri(voice.DownloadURL);
                    path = Path.Combine(downloadFolder, Path.GetFileName(uri.LocalPath));
                    Logging.FSLogInformation(Logger.General, "Downloading voice {0} from {1}", m_currentVoice, uri);
                    await m_webClient.DownloadFileTaskAsync(uri, path);
                }
                catch (Exception ex)
                {
                    // A cancelled download ends here too; only a failure is shown.
                    if (m_canceled) return false;

                    Logging.FSLogError(Logger.General, "Failed to download voice {0}.", m_currentVoice);
                    Logging.FSLogError(Logger.General, ex);

                    string error = string.Format(DownloadErrorFormat, m_currentVoice);
                    HttpWebResponse response = (ex as WebException)?.Response as HttpWebResponse;
                    if (response != null)
                        error += string.Format(ErrorCodeFormat, (int)response.StatusCode);
                    RaiseRequestShowError(new RequestShowErrorEventArgs(DownloadErrorTitle, error));
                    return false;
                }

                m_installers.Add(new Installer { Name = voice.VoiceName, Path = path });
            }

            return !m_canceled;
        }
    }
}
