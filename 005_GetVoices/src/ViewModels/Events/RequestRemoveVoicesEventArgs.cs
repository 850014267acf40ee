/*
 * Carries the voices chosen for removal to the RequestRemoveVoices handler. AreVoicesCompact
 * starts as false, and the handler can set DialogResult to report its outcome.
 */
using System;
using System.Collections.Generic;

namespace GetVoices.ViewModels.Events
{
    internal class RequestRemoveVoicesEventArgs : EventArgs
    {
        public bool AreVoicesCompact { get; set; } = false;

        public RequestRemoveVoicesEventArgs(IEnumerable<VoiceUninstallOption> voices)
        {
            Voices = voices;
        }

        public IEnumerable<VoiceUninstallOption> Voices { get; set; }
        public bool? DialogResult { get; set; }
    }
}
