// Stand-in for the Speech SDK's KeywordRecognizer (Microsoft.CognitiveServices.Speech): listens to
// the microphone's utterances until one holds the keyword's text.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech.Audio;

namespace Microsoft.CognitiveServices.Speech
{
    public sealed class KeywordRecognizer : IDisposable
    {
        private readonly AudioConfig _audioConfig;
        private CancellationTokenSource _listening = new CancellationTokenSource();

        public KeywordRecognizer(AudioConfig audioConfig)
        {
            _audioConfig = audioConfig ?? throw new ArgumentNullException(nameof(audioConfig));
        }

        public event EventHandler<KeywordRecognitionEventArgs> Recognized;

        public event EventHandler<SpeechRecognitionCanceledEventArgs> Canceled;

        /// <summary>
        /// Raises Recognized from a background task when an utterance holds the keyword, or
        /// Canceled when the microphone has no more to hear. The task ends with the result, or
        /// null when stopped.
        /// </summary>
        public Task<RecognitionResult> RecognizeOnceAsync(KeywordRecognitionModel model)
        {
            CancellationTokenSource listening = new CancellationTokenSource();
            _listening = listening;
            string sessionId = Guid.NewGuid().ToString("N");
            return Task.Run(() =>
            {
                string utterance;
                while (_audioConfig.TryHear(listening.Token, out utterance))
                {
                    if (utterance.IndexOf(model.Keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        RecognitionResult result = new RecognitionResult(model.Keyword);
                        Recognized?.Invoke(this, new KeywordRecognitionEventArgs(sessionId, result));
                        return result;
                    }
                }
                if (!listening.IsCancellationRequested)
                {
                    Canceled?.Invoke(this, new SpeechRecognitionCanceledEventArgs(sessionId, _audioConfig.ErrorCode));
                }
                return null;
            });
        }

        public Task StopRecognitionAsync()
        {
            _listening.Cancel();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _listening.Cancel();
        }
    }
}
