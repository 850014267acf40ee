using System;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides data when the task has recognized a text.
    /// </summary>
    public class RecognizedTextEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecognizedTextEventArgs"/> class.
        /// </summary>
        /// <param name="recognizedText">The recognized text.</param>
        /// <param name="duration">The duration.</param>
        public RecognizedTextEventArgs(string recognizedText, TimeSpan duration)
        {
            // Both values are stored as given; the text is not checked, so a handler may receive
            // null or an empty string.
            RecognizedText = recognizedText;
            // Duration is kept alongside the text so handlers of recognizing and recognized events
            // see the same pair.
            Duration = duration;
        }

        /// <summary>
        /// The recognized text.
        /// </summary>
        public string RecognizedText { get; private set; }

        /// <summary>
        /// The duration.
        /// </summary>
        public TimeSpan Duration { get; private set; }
    }
}
