using System;
using System.Threading.Tasks;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides methods to initialize and operates for language recognition.
    /// </summary>
    public interface ILanguageRecognition
    {
        /// <summary>
        /// This event fires when the language recognition starts.
        /// </summary>
        event EventHandler LanguageRecognitionStarted;

        /// <summary>
        /// This event fires when the language recognition stops.
        /// </summary>
        event EventHandler LanguageRecognitionStopped;

        /// <summary>
        /// This event fires when the language recognition has ended.
        /// </summary>
        event EventHandler<RecognitionCanceledEventArgs> LanguageRecognitionCanceled;

        /// <summary>
        /// Gets the result of prediction by using the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>A asynchronous task containing response of prediction.</returns>
        Task<ILanguageRecognitionResponse> GetPredictionAsync(string message);

        /// <summary>
        /// Initializes this language recognition.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="predictionLanguage">The prediction language.</param>
        /// <returns>A value indicating whether to initialize is success.</returns>
        bool Initialize(string productName, Version productVersion, string predictionLanguage);

        /// <summary>
        /// Destroys this language recognition.
        /// </summary>
        /// <returns>A value indicating whether to destroy is success.</returns>
        bool Destroy();
    }
}
