/*
 * A flat list of word and part-of-speech pairs, which ToDictionary regroups into a WordDictionary
 * keyed first by word, then by part of speech.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class DictionaryCollection : List<DictionaryElement>
    {
        public DictionaryCollection() { }

        public DictionaryCollection(List<DictionaryElement> dictionaryCollection)
        {
            foreach (DictionaryElement element in dictionaryCollection)
                this.Add(element);
        }
        /// <summary>
        /// Keeps the first element for each word and part of speech and drops later duplicates.
        /// Example: (run, verb), (run, noun), (run, verb) gives run mapping to verb and noun, with
        /// verb holding the first element.
        /// </summary>
        public WordDictionary ToDictionary()
        {
            WordDictionary dictionaryDictionary = new WordDictionary();
            foreach (DictionaryElement word in this)
            {
                if (!dictionaryDictionary.ContainsKey(word.Word))
                {
                    dictionaryDictionary.Add(word.Word, new Dictionary<string, DictionaryElement>());
                }
                Dictionary<string, DictionaryElement> dictionaryEntrySet = dictionaryDictionary[word.Word];
                if (dictionaryEntrySet.ContainsKey(word.PartOfSpeech))
                {
                    continue;
                }
                dictionaryEntrySet.Add(word.PartOfSpeech, word);
            }
            return dictionaryDictionary;
        }
    }
}
