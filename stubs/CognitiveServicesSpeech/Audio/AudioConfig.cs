// Stand-in for the Speech SDK's AudioConfig (Microsoft.CognitiveServices.Speech.Audio): the
// microphone hears lines of text, one utterance a line, from a text file or standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.CognitiveServices.Speech.Audio
{
    public sealed class AudioConfig
    {
        private readonly BlockingCollection<string> _utterances = new BlockingCollection<string>();

        private AudioConfig(Func<TextReader> open)
        {
            Task.Run(() => Listen(open));
        }

        /// <summary>
        /// The default microphone is standard input.
        /// </summary>
        public static AudioConfig FromDefaultMicrophoneInput()
        {
            return new AudioConfig(() => Console.In);
        }

        /// <summary>
        /// The microphone named by the id is the text file at that path.
        /// </summary>
        public static AudioConfig FromMicrophoneInput(string deviceName)
        {
            return new AudioConfig(() => File.OpenText(deviceName));
        }

        /// <summary>
        /// Set when the microphone could not be read; recognizers then cancel with this code.
        /// </summary>
        internal CancellationErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// Waits for the next utterance. False once the microphone has no more, or when stopped.
        /// </summary>
        internal bool TryHear(CancellationToken stop, out string utterance)
        {
            utterance = null;
            try
            {
                return _utterances.TryTake(out utterance, Timeout.Infinite, stop);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        private void Listen(Func<TextReader> open)
        {
            try
            {
                TextReader reader = open();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        _utterances.Add(line.Trim());
                    }
                }
            }
            catch (Exception)
            {
                ErrorCode = CancellationErrorCode.RuntimeError;
            }
            _utterances.CompleteAdding();
        }
    }
}
