using System;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides data when the task has finished execution prematurely.
    /// </summary>
    public class RecognitionCanceledEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RecognitionCanceledEventArgs"/> class.
        /// </summary>
        /// <param name="error">The cancellation error.</param>
        public RecognitionCanceledEventArgs(CancellationErrors error)
        {
            // The error is fixed at construction because the setter is private, so every handler
            // of one raised event reads the same value.
            Error = error;
        }

        /// <summary>
        /// The cancellation error.
        /// </summary>
        public CancellationErrors Error { get; private set; }
    }
}
