/*
 * Carries the voices to install and the AreOnlyVE1VoicesInstalled flag from a view model to the
 * view that handles the request. The handler reports its outcome through DialogResult, which stays
 * null until set.
 */
using System;
using System.Collections.Generic;

namespace GetVoices.ViewModels.Events
{
    public class RequestInstallVoicesEventArgs : EventArgs
    {
        public RequestInstallVoicesEventArgs(IEnumerable<VoiceInstallOption> voices, bool areOnlyVE1VoicesInstalled)
        {
            Voices = voices;
            AreOnlyVE1VoicesInstalled = areOnlyVE1VoicesInstalled;
        }

        public bool AreOnlyVE1VoicesInstalled { get; set; }

        public IEnumerable<VoiceInstallOption> Voices { get; set; }
        public bool? DialogResult { get; set; }
    }
}
