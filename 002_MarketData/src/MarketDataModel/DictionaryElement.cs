/*
 * One dictionary entry pairing a word with its part of speech; WordDictionary keys entries by
 * both.
 */
namespace MarketData.MarketDataModel
{
    public class DictionaryElement
    {
        public DictionaryElement() { }

        public DictionaryElement(string word, string partOfSpeech)
        {
            this.Word = word;
            this.PartOfSpeech = partOfSpeech;
        }
        public string Word { get; set; }
        public string PartOfSpeech { get; set; }
    }
}
