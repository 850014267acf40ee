using System;
using System.Threading.Tasks;

namespace Recognition.Interfaces
{
    /// <summary>
    /// Provides methods to initialize and operates for speech recognition.
    /// </summary>
    public interface ISpeechRecognition
    {
        /// <summary>
        /// This event fires when the keyword recognition has ended.
        /// </summary>
        event EventHandler<RecognitionCanceledEventArgs> KeywordRecognitionCanceled;

        /// <summary>
        /// This event fires when the task has recognized a keyword.
        /// </summary>
        event EventHandler<RecognizedKeywordEventArgs> KeywordRecognized;

        /// <summary>
        /// This event fires when a new session has been started.
        /// </summary>
        event EventHandler SessionStarted;

        /// <summary>
        /// This event fires when a session terminates.
        /// </summary>
        event EventHandler SessionStopped;
        
        /// <summary>
        /// This event fires when the speech recognition is canceled.
        /// </summary>
        event EventHandler<RecognitionCanceledEventArgs> SpeechRecognitionCanceled;

        /// <summary>
        /// This event fires when the beginning of speech has been detected by the task.
        /// </summary>
        event EventHandler SpeechStartDetected;

        /// <summary>
        /// This event fires when the end of speech has been detected by the task.
        /// </summary>
        event EventHandler SpeechEndDetected;

        /// <summary>
        /// This event fires when the task has detected text of speech.
        /// </summary>
        event EventHandler<RecognizedTextEventArgs> SpeechRecognizing;

        /// <summary>
        /// This event fires when the task has completely recognized a text of speech.
        /// </summary>
        event EventHandler<RecognizedTextEventArgs> SpeechRecognized;

        /// <summary>
        /// Initializes this speech recognition.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="productVersion">The product version.</param>
        /// <param name="recognitionLanguage">The recognition language.</param>
        /// <returns>A value indicating whether to initialize is success.</returns>
        bool Initialize(string productName, Version productVersion, string recognitionLanguage);

        /// <summary>
        /// Destroys this speech recognition.
        /// </summary>
        /// <returns>A value indicating whether to destroy is success.</returns>
        bool Destroy();

        /// <summary>
        /// Gets the recognition language.
        /// </summary>
        /// <returns>The recognition language.</returns>
        string GetLanguage();

        /// <summary>
        /// Gets the keywords to recognition.
        /// </summary>
        /// <returns>The keywords</returns>
        string[] GetAllKeywords();

        /// <summary>
        /// Enables the speech recognition.
        /// </summary>
        /// <param name="microphoneId">The audio input device.</param>
        /// <returns>A value indicating whether to enable is success.</returns>
        bool Enable(string microphoneId);

        /// <summary>
        /// Disables the speech recognition.
        /// </summary>
        /// <returns>A value indicating whether to disable is success.</returns>
        bool Disable();

        /// <summary>
        /// Gets a value indicating whether this speech recognition is enabled.
        /// </summary>
        /// <returns>A value indicating whether this speech recognition is enabled.</returns>
        bool IsEnabled();

        /// <summary>
        /// Starts the keyword recognition.
        /// </summary>
        Task StartKeywordRecognitionAsync(string keywordName);

        /// <summary>
        /// Stops the keyword recognition.
        /// </summary>
        Task StopKeywordRecognitionAsync();

        /// <summary>
        /// Gets a value indicating whether keyword recognition has started.
        /// </summary>
        bool IsKeywordRecognitionStarted();

        /// <summary>
        /// Starts a recognition operation, that recognizes a single utterance.
        /// </summary>
        Task RecognizeOnceAsync();

        /// <summary>
        /// Stops a recognition that started before.
        /// </summary>
        Task StopRecognizeOnceAsync();
    }
}
