// Stand-in for the Speech SDK's SpeechRecognitionCanceledEventArgs (Microsoft.CognitiveServices.Speech).
namespace Microsoft.CognitiveServices.Speech
{
    public class SpeechRecognitionCanceledEventArgs : SpeechRecognitionEventArgs
    {
        /// <summary>
        /// Result is null in this stub, unlike the Speech SDK, where a canceled event carries a
        /// result with reason Canceled.
        /// </summary>
        internal SpeechRecognitionCanceledEventArgs(string sessionId, CancellationErrorCode errorCode) : base(sessionId, null)
        {
            ErrorCode = errorCode;
        }

        public CancellationErrorCode ErrorCode { get; }

        public override string ToString()
        {
            return base.ToString() + ", ErrorCode: " + ErrorCode;
        }
    }
}
