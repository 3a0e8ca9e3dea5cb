/*
 * A two-level lookup from word to part of speech to DictionaryElement, as built by
 * DictionaryCollection.ToDictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace MarketData.MarketDataModel
{
    public class WordDictionary : Dictionary<string,Dictionary<string,DictionaryElement>>
    {
        public WordDictionary() { }
        /// <summary>
        /// Flattens every entry back into one DictionaryCollection, word by word, in the
        /// dictionary's enumeration order.
        /// </summary>
        public DictionaryCollection ToList()
        {
            DictionaryCollection dictionaryList = new DictionaryCollection();
            List<string> lstWords = new List<string>(Keys);
            foreach(string word in lstWords)
            {
                Dictionary <string,DictionaryElement> entriesByWord = this[word];
                DictionaryCollection entryByWord = new DictionaryCollection(entriesByWord.Values.ToList());
                dictionaryList.AddRange(entryByWord);
            }
            return dictionaryList;
        }
        /// <summary>
        /// True only when the word exists and has an entry for that part of speech; both lookups
        /// use the default case-sensitive string comparer.
        /// </summary>
        public bool ContainsKeyAs(string word, string partOfSpeech)
        {
            if (!ContainsKey(word)) return false;
            Dictionary<string, DictionaryElement> wordEntries = this[word];
            if (!wordEntries.ContainsKey(partOfSpeech)) return false;
            return true;
        }
    }
}
