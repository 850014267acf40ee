// Stand-in for the Speech SDK's recognition results (Microsoft.CognitiveServices.Speech): the text
// heard and how long it took to say.
using System;

namespace Microsoft.CognitiveServices.Speech
{
    public class RecognitionResult
    {
        internal RecognitionResult(string text)
        {
            Text = text;
            // About 2.5 words a second.
            Duration = TimeSpan.FromMilliseconds(400 * text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        public string Text { get; }

        public TimeSpan Duration { get; }
    }
}
