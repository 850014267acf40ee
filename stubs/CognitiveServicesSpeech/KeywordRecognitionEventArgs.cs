// Stand-in for the Speech SDK's KeywordRecognitionEventArgs (Microsoft.CognitiveServices.Speech).
namespace Microsoft.CognitiveServices.Speech
{
    public class KeywordRecognitionEventArgs : RecognitionEventArgs
    {
        internal KeywordRecognitionEventArgs(string sessionId, RecognitionResult result) : base(sessionId)
        {
            Result = result;
        }

        public RecognitionResult Result { get; }

        public override string ToString()
        {
            return base.ToString() + ", Keyword: " + Result?.Text;
        }
    }
}
