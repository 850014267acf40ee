// Stand-in for the Speech SDK's KeywordRecognitionModel (Microsoft.CognitiveServices.Speech): the
// model file holds the keyword's text.
using System.IO;

namespace Microsoft.CognitiveServices.Speech
{
    public sealed class KeywordRecognitionModel
    {
        private KeywordRecognitionModel(string keyword)
        {
            Keyword = keyword;
        }

        public static KeywordRecognitionModel FromFile(string fileName)
        {
            return new KeywordRecognitionModel(File.ReadAllText(fileName).Trim());
        }

        internal string Keyword { get; }
    }
}
