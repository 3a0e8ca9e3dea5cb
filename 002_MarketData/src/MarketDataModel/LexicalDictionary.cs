/*
 * Maps a word to its LexicalElement; ToList copies the values, without the keys, into a
 * LexicalCollection.
 */
using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    public class LexicalDictionary : Dictionary<string,LexicalElement>
    {
        public LexicalDictionary() { }
        public LexicalCollection ToList()
        {
            List<LexicalElement> lexicalElements = new List<LexicalElement>(Values);
            return new LexicalCollection(lexicalElements);
        }
    }
}
