// Stand-in for the Speech SDK's SpeechRecognitionEventArgs (Microsoft.CognitiveServices.Speech).
namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechRecognitionEventArgs : RecognitionEventArgs
    {
        internal SpeechRecognitionEventArgs(string sessionId, RecognitionResult result) : base(sessionId)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }

        public override string ToString()
        {
            return base.ToString() + ", Text: " + Result?.Text;
        }
    }
}
