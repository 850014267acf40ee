using Recognition.Interfaces;
using Recognition.Speech;
using Recognition.Language;

namespace Recognition
{
    /// <summary>
    /// Factory for creating Speech and Language instances
    /// </summary>
    public static class RecognitionFactory
    {
        /// <summary>
        /// Creates a speech recognition connection locally embedded.
        /// </summary>
        public static ISpeechRecognition CreateSpeechRecognitionInstance()
        {
            // Each call returns a new connection. No instance is cached or shared.
            return new SpeechConnection();
        }

        /// <summary>
        /// Creates a language recognition connection for LUIS recognition
        /// </summary>
        public static ILanguageRecognition CreateLanguageRecognitionInstance()
        {
            // Each call returns a new LUIS connection, and the caller owns it.
            return new LuisConnection();
        }

    }
}
