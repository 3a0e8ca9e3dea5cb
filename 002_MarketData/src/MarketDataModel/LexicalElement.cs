/*
 * One sentiment word: its text, part of speech and sentiment label. The constants give the allowed
 * label and part-of-speech strings.
 */
namespace MarketData.MarketDataModel
{
    public class LexicalElement
    {
        public const string POSITIVE_SENTIMENT = "Positive";
        public const string NEGATIVE_SENTIMENT = "Negative";
        public const string NEUTRAL_SENTIMENT = "Neutral";

        public const string VERB = "verb";
        public const string ADJECTIVE = "adjective";
        public const string ADVERB = "adverb";
        public const string NOUN = "noun";
        public const string CONJUNCTION = "conjunction";
        public LexicalElement() { }

        /// <summary>
        /// Leaves PartOfSpeech null; only the word and the sentiment label are set.
        /// </summary>
        public LexicalElement(string word, string sentiment)
        {
            Word = word;
            Sentiment = sentiment;
        }
        public string Word { get; set; }
        public string PartOfSpeech { get; set; }        
        public string Sentiment { get; set; }
    }
}
