using System;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides data when the task has recognized a keyword.
    /// </summary>
    public class RecognizedKeywordEventArgs : RecognizedTextEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecognizedKeywordEventArgs"/> class.
        /// </summary>
        /// <param name="recognizedText">The recognized text.</param>
        /// <param name="duration">The duration.</param>
        public RecognizedKeywordEventArgs(string recognizedText, TimeSpan duration) : base(recognizedText, duration)
        {
            // Defaults to false so the keyword is honoured unless a handler sets this public
            // property to true while handling the event.
            IgnoreRecognize = false;
        }

        /// <summary>
        /// Ignore current keyword recognize or not.
        /// </summary>
        public bool IgnoreRecognize { get; set; }
    }
}
