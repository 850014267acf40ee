// Stand-in for the Speech SDK's SpeechRecognizer (Microsoft.CognitiveServices.Speech): recognizes
// the microphone's next utterance and raises the SDK's events in the SDK's order.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public sealed class SpeechRecognizer : IDisposable
    {
        private readonly SpeechConfig _speechConfig;
        private readonly AudioConfig _audioConfig;
        private CancellationTokenSource _recognizing = new CancellationTokenSource();

        public SpeechRecognizer(SpeechConfig speechConfig, AudioConfig audioConfig)
        {
            _speechConfig = speechConfig ?? throw new ArgumentNullException(nameof(speechConfig));
            _audioConfig = audioConfig ?? throw new ArgumentNullException(nameof(audioConfig));
        }

        public event EventHandler<SessionEventArgs> SessionStarted;
        public event EventHandler<SessionEventArgs> SessionStopped;
        public event EventHandler<RecognitionEventArgs> SpeechStartDetected;
        public event EventHandler<RecognitionEventArgs> SpeechEndDetected;
        public event EventHandler<SpeechRecognitionEventArgs> Recognizing;
        public event EventHandler<SpeechRecognitionEventArgs> Recognized;
        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;

        /// <summary>
        /// Raises the events from a background task; the task ends after SessionStopped with the
        /// result, or null when canceled or stopped. The service refuses a blank key or region.
        /// </summary>
        public Task<RecognitionResult> RecognizeOnceAsync()
        {
            CancellationTokenSource recognizing = new CancellationTokenSource();
            _recognizing = recognizing;
            string sessionId = Guid.NewGuid().ToString("N");
            return Task.Run(() =>
            {
                RecognitionResult result = null;
                SessionStarted?.Invoke(this, new SessionEventArgs(sessionId));
                string utterance;
                // Only a blank key or region is refused here, while the real service also refuses
                // a non-blank key it does not accept.
                if (String.IsNullOrWhiteSpace(_speechConfig.SubscriptionKey) || String.IsNullOrWhiteSpace(_speechConfig.Region))
                {
                    Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(sessionId, CancellationErrorCode.AuthenticationFailure));
                }
                else if (!_audioConfig.TryHear(recognizing.Token, out utterance))
                {
                    if (!recognizing.IsCancellationRequested)
                    {
                        Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(sessionId, _audioConfig.ErrorCode));
                    }
                }
                else
                {
                    SpeechStartDetected?.Invoke(this, new RecognitionEventArgs(sessionId));
                    string[] words = utterance.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int count = 1; count <= words.Length; count++)
                    {
                        Recognizing?.Invoke(this, new SpeechRecognitionEventArgs(sessionId, new RecognitionResult(String.Join(" ", words, 0, count))));
                    }
                    result = new RecognitionResult(String.Join(" ", words));
                    Recognized?.Invoke(this, new SpeechRecognitionEventArgs(sessionId, result));
                    SpeechEndDetected?.Invoke(this, new RecognitionEventArgs(sessionId));
                }
                SessionStopped?.Invoke(this, new SessionEventArgs(sessionId));
                // Null is returned here where the SDK's RecognizeOnceAsync still gives a result,
                // its Reason saying Canceled or NoMatch.
                return result;
            });
        }

        public Task StopContinuousRecognitionAsync()
        {
            _recognizing.Cancel();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _recognizing.Cancel();
        }
    }
}
