// Stand-in for the Speech SDK's RecognitionEventArgs (Microsoft.CognitiveServices.Speech).
namespace Microsoft.CognitiveServices.Speech
{
    public class RecognitionEventArgs : SessionEventArgs
    {
        internal RecognitionEventArgs(string sessionId) : base(sessionId) { }
    }
}
