// Stand-in for the Speech SDK's SessionEventArgs (Microsoft.CognitiveServices.Speech).
using System;

namespace Microsoft.CognitiveServices.Speech
{
    public class SessionEventArgs : EventArgs
    {
        internal SessionEventArgs(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; }

        public override string ToString()
        {
            return "SessionId: " + SessionId;
        }
    }
}
