/*
 * Scores a headline's sentiment as Positive, Negative or Neutral, using positive and negative word
 * lexicons and a part-of-speech word dictionary loaded from the data access layer. The shared
 * instance is built once through GetInstance, and its constructor reads both lexicons and the
 * dictionary, so callers reuse the same in-memory lookups. Each headline is split into words,
 * cleaned, and walked from last word to first, adding a growing weight to a positive or negative
 * total with adjustments for adjectives, verbs and nouns. The private static methods rebuild or
 * enrich the backing tables from plain word-list files, one word per line.
 */
using MarketData.DataAccess;
using MarketData.MarketDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MarketData.Generator
{
    public class SentimentGenerator
    {
        /// <summary>
        /// Single shared instance, created on first GetInstance call; the three lookups below
        /// belong to it and are only read after construction.
        /// </summary>
        private static SentimentGenerator sentimentGeneratorInstance = null;
        private LexicalDictionary negativeLexicon = null;
        private LexicalDictionary positiveLexicon = null;
        private WordDictionary wordDictionary = null;

        /// <summary>
        /// Reads the lexicon collection twice, once per polarity label, and the word dictionary
        /// once; construction therefore costs three database reads.
        /// </summary>
        private SentimentGenerator()
        {
            negativeLexicon = LexicalDA.GetLexicalCollection().ToDictionary("Negative");
            positiveLexicon = LexicalDA.GetLexicalCollection().ToDictionary("Positive");
            wordDictionary = DictionaryDA.GetDictionaryCollection().ToDictionary();
        }

        /// <summary>
        /// Locking on the type object makes the null check and creation atomic, so concurrent first
        /// callers still get the same instance.
        /// </summary>
        public static SentimentGenerator GetInstance()
        {
            lock (typeof(SentimentGenerator))
            {
                if (sentimentGeneratorInstance == null)
                {
                    sentimentGeneratorInstance = new SentimentGenerator();
                }

                return sentimentGeneratorInstance;
            }
        }

        /// <summary>
        /// Replaces the whole dictionary table with the four word-list files, tagging each word
        /// with its part of speech; a word listed in several files is inserted once per file.
        /// </summary>
        private static void InitializeWordDatabase()
        {
            List<string> verbs = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\verbs.txt").Values.ToList();
            List<string> adjectives = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\adjectives.txt").Values.ToList();
            List<string> adverbs = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\adverbs.txt").Values.ToList();
            List<string> nouns = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\nouns.txt").Values.ToList();

            // Truncation happens only after all four files are read, so a failure while loading
            // leaves the table untouched.
            DictionaryDA.TruncateDictionary();

            DictionaryCollection collection = new DictionaryCollection();
            foreach (string word in verbs) collection.Add(new DictionaryElement(word, "verb"));
            DictionaryDA.InsertDictionaryCollection(collection);

            collection = new DictionaryCollection();
            foreach (string word in adjectives) collection.Add(new DictionaryElement(word, "adjective"));
            DictionaryDA.InsertDictionaryCollection(collection);

            collection = new DictionaryCollection();
            foreach (string word in adverbs) collection.Add(new DictionaryElement(word, "adverb"));
            DictionaryDA.InsertDictionaryCollection(collection);

            collection = new DictionaryCollection();
            foreach (string word in nouns) collection.Add(new DictionaryElement(word, "noun"));
            DictionaryDA.InsertDictionaryCollection(collection);
        }

        /// <summary>
        /// Replaces the lexicon table with the negative and positive word lists; duplicate lines
        /// within one file are collapsed by LoadFile.
        /// </summary>
        private static void InitializeLexicalDatabase()
        {
            Dictionary<string, string> negativeItems = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\negativelexicon.txt");
            Dictionary<string, string> positiveItems = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\positivelexicon.txt");

            List<string> negativeLex = new List<string>(negativeItems.Values);
            List<string> positiveLex = new List<string>(positiveItems.Values);

            LexicalCollection collection = new LexicalCollection();
            LexicalCollection collection2 = new LexicalCollection();

            foreach (string word in negativeLex) collection2.Add(new LexicalElement(word, "Negative"));
            foreach (string word in positiveLex) collection.Add(new LexicalElement(word, "Positive"));

            // Negative entries are inserted before positive ones, each as its own batch.
            LexicalDA.TruncateLexicon();
            LexicalDA.InsertLexicalCollection(collection2);
            LexicalDA.InsertLexicalCollection(collection);
        }

        /// <summary>
        /// Fills in missing parts of speech on the stored lexicon entries by matching them against
        /// the four word lists, then writes both lexicons back.
        /// </summary>
        private static void UpdatePartsOfSpeech()
        {
            List<string> verbs = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\verbs.txt").Values.ToList();
            List<string> adjectives = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\adjectives.txt").Values.ToList();
            List<string> adverbs = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\adverbs.txt").Values.ToList();
            List<string> nouns = LoadFile(@"C:\boneyard\marketdata\LexicalAnalysis\nouns.txt").Values.ToList();
            LexicalDictionary negativeLexicon = LexicalDA.GetLexicalCollection().ToDictionary("Negative");
            LexicalDictionary positiveLexicon = LexicalDA.GetLexicalCollection().ToDictionary("Positive");

            // Order matters: ApplyList only sets a part of speech that is still null, so a word
            // found in both verbs and nouns keeps "verb".
            ApplyList(verbs, negativeLexicon, positiveLexicon, "verb");
            ApplyList(adjectives, negativeLexicon, positiveLexicon, "adjective");
            ApplyList(adverbs, negativeLexicon, positiveLexicon, "adverb");
            ApplyList(nouns, negativeLexicon, positiveLexicon, "noun");

            LexicalDA.UpdateLexicalElements(negativeLexicon.ToList());
            LexicalDA.UpdateLexicalElements(positiveLexicon.ToList());
        }

        /// <summary>
        /// Looks up each list word exactly as written in the file, so the match is case-sensitive
        /// against the lexicon keys, and a word in both lexicons is updated in each.
        /// </summary>
        private static void ApplyList(List<string> list, Dictionary<string, LexicalElement> negativeItems, Dictionary<string, LexicalElement> positiveItems, string partOfSpeech)
        {
            foreach (string word in list)
            {
                if (negativeItems.ContainsKey(word))
                {
                    LexicalElement element = negativeItems[word];
                    // An existing part of speech is never overwritten; only null values are
                    // filled.
                    if (element.PartOfSpeech == null) element.PartOfSpeech = partOfSpeech;
                }

                if (positiveItems.ContainsKey(word))
                {
                    LexicalElement element = positiveItems[word];
                    if (element.PartOfSpeech == null) element.PartOfSpeech = partOfSpeech;
                }
            }
        }

        /// <summary>
        /// Returns the file's distinct non-empty lines as a dictionary whose key and value are both
        /// the line, so callers can use either Keys or Values.
        /// </summary>
        private static Dictionary<string, string> LoadFile(string pathFileName)
        {
            StreamReader reader = null;
            Dictionary<string, string> parsedItems = new Dictionary<string, string>();

            try
            {
                reader = File.OpenText(pathFileName);
                string line = null;

                while ((line = reader.ReadLine()) != null)
                {
                    // Only a truly empty line is skipped; a line of spaces is kept as a word.
                    if ("".Equals(line)) continue;
                    if (parsedItems.ContainsKey(line)) continue;

                    parsedItems.Add(line, line);
                }

                return parsedItems;
            }
            catch (Exception)
            {
                // Any exception while opening or reading yields null rather than a partial
                // dictionary.
                return null;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Pairs the headline with the label computed from its Entry text.
        /// </summary>
        public HeadlineSentiment ProcessHeadline(Headline headline)
        {
            lock (this)
            {
                string sentiment = ProcessHeadlineEntry(headline.Entry);
                return new HeadlineSentiment(headline, sentiment);
            }
        }

        /// <summary>
        /// Walks the words from last to first; weight starts at 1 and grows by one for each new
        /// distinct word that reaches the end of the loop, so earlier words count more. With two
        /// plain words "A B" where A is positive and B negative, B adds 1 to negative, weight
        /// becomes 2, A adds 2 to positive, and the result is Positive.
        /// </summary>
        public string ProcessHeadlineEntry(string headline)
        {
            lock (this)
            {
                StringBuilder diagnostics = new StringBuilder();
                Dictionary<string, string> uniqueWords = new Dictionary<string, string>();
                // Hyphens split words, so "cut-rate" becomes two words scored separately.
                string[] words = headline.Split(new char[] { ' ', '-' });
                double weight = 1;
                double positive = 0;
                double negative = 0;

                // The index i refers to the raw split array, so the checks i == 0 and i > 0 refer
                // to word positions before any word is skipped by cleaning.
                for (int i = words.Length - 1; i >= 0; i--)
                {
                    string originalWord = words[i];
                    string word = originalWord.Trim().ToLower();
                    word = CleanASCII(word);

                    // Filtering order: non-ASCII and control characters are removed, words with
                    // rejected symbols are dropped, listed punctuation is stripped, then words
                    // starting or ending with a dot, tilde or digit are dropped.
                    if (!Keep(word)) continue;

                    word = Clean(word);
                    word = CleanStartsWithEndsWith(word);

                    if (!KeepStartsWithEndsWith(word)) continue;
                    // The numeric test uses the uncleaned word, so something like "12.5" is
                    // dropped here even if cleaning had not already rejected it.
                    if (IsNumber(originalWord)) continue;

                    word = word.Trim();

                    if (word.Length == 0) continue;

                    bool isNegativeWord = IsNegativeWord(word);
                    bool isPositiveWord = IsPositiveWord(word);
                    bool isVerb = IsPartOfSpeech(word, "verb");
                    bool isNoun = IsPartOfSpeech(word, "noun");

                    // A word found in both lexicons is scored only as negative because this branch
                    // is checked first.
                    if (isNegativeWord)
                    {
                        negative += weight;

                        // An adjective that is the first word of the headline has its contribution
                        // cancelled, leaving the totals unchanged for it.
                        if (IsPartOfSpeech(word, "adjective") && i == 0)
                        {
                            negative -= weight;
                        }
                        else if (isVerb && i > 0)
                        {
                            string prevWord = words[i - 1].Trim().ToLower();

                            // check for negation
                            if (IsPartOfSpeech(prevWord, "adjective"))
                            {
                                // The weight is first lowered by one and that lowered value is
                                // added on top of the earlier addition; with weight 3 the negative
                                // total grows by 3 then 2, weight stays 2, the preceding adjective
                                // is skipped by i--, and the weight increment at the bottom is
                                // bypassed.
                                negative += weight = weight - 1;
                                i--;
                                continue; 
                            }

                            // check for noun n-gram
                            if(isNoun)
                            {
                                // Scans every later raw word (untrimmed and not lower-cased)
                                // tagged as a noun and adds a flat 1.0 to negative for each one
                                // that is in the positive lexicon.
                                List<string> nextVerbs = FindNextNouns(words, i + 1);
                                for (int e = 0; e < nextVerbs.Count; e++)
                                {
                                    isNegativeWord = IsNegativeWord(nextVerbs[e]);
                                    isPositiveWord = IsPositiveWord(nextVerbs[e]);
                                    if (isPositiveWord) negative += 1.0;
                                }
                            }

                        }
                        else if (isNoun && i > 0)
                        {
                            // For a negative noun, each later raw word tagged as a verb that is
                            // also a positive word adds 1.0 to negative.
                            List<string> nextVerbs = FindNextVerbs(words, i + 1);
                            for (int e = 0; e < nextVerbs.Count; e++)
                            {
                                isNegativeWord = IsNegativeWord(nextVerbs[e]);
                                isPositiveWord = IsPositiveWord(nextVerbs[e]);
                                if (isPositiveWord) negative += 1.0;
                            }

                            // Skipping the bottom of the loop means this noun neither counts as a
                            // distinct word nor raises the weight.
                            continue;
                        }
                    }
                    else if (isPositiveWord)
                    {
                        positive += weight;

                        if (IsPartOfSpeech(word, "adjective") && i == 0)
                        {
                            positive -= weight;
                        }
                        else if (isVerb && i > 0)
                        {
                            string prevWord = words[i - 1].Trim().ToLower();

                            // check for negation
                            if (IsPartOfSpeech(prevWord, "adjective"))
                            {
                                positive += weight = weight - 1;
                                i--;
                                continue;
                            }
                        }
                    }

                    // A repeated word still adds to the totals above, but only its first
                    // occurrence raises the weight.
                    if (uniqueWords.ContainsKey(word)) continue;
                    uniqueWords.Add(word, word);
                    weight += 1.0;
                }

                // Equal totals, including headlines with no lexicon words, give "Neutral".
                string overallIndicator = "Neutral";

                if (positive > negative)
                {
                    overallIndicator = "Positive";
                }
                else if (negative > positive)
                {
                    overallIndicator = "Negative";
                }

                return overallIndicator;
            }
        }

        /// <summary>
        /// Collects every verb from startingIndex to the end of the array, not just the next one;
        /// words are tested as they appear in the split array.
        /// </summary>
        private List<string> FindNextVerbs(string[] words, int startingIndex)
        {
            List<string> nextVerbs = new List<string>();
            for (int i = startingIndex; i < words.Length; i++)
            {
                if (IsPartOfSpeech(words[i], "verb")) nextVerbs.Add(words[i]);
            }

            return nextVerbs;
        }

        /// <summary>
        /// Same scan as FindNextVerbs, collecting nouns instead.
        /// </summary>
        private List<string> FindNextNouns(string[] words, int startingIndex)
        {
            List<string> nextNouns = new List<string>();
            for (int i = startingIndex; i < words.Length; i++)
            {
                if (IsPartOfSpeech(words[i], "noun")) nextNouns.Add(words[i]);
            }

            return nextNouns;
        }

        /// <summary>
        /// Applies the same word cleaning as ProcessHeadlineEntry and writes one console line per
        /// kept word with its part of speech and polarity, without any scoring.
        /// </summary>
        public void PrintHeadlineEntry(string headline)
        {
            lock (this)
            {
                StringBuilder diagnostics = new StringBuilder();
                Dictionary<string, string> uniqueWords = new Dictionary<string, string>();
                string[] words = headline.Split(new char[] { ' ', '-' });

                for (int i = words.Length - 1; i >= 0; i--)
                {
                    string originalWord = words[i];
                    string word = originalWord.Trim().ToLower();
                    word = CleanASCII(word);

                    if (!Keep(word)) continue;

                    word = Clean(word);
                    word = CleanStartsWithEndsWith(word);

                    if (!KeepStartsWithEndsWith(word)) continue;
                    if (IsNumber(originalWord)) continue;

                    word = word.Trim();

                    if (word.Length == 0) continue;

                    bool isNegativeWord = IsNegativeWord(word);
                    bool isPositiveWord = IsPositiveWord(word);
                    bool isVerb = IsPartOfSpeech(word, "verb");
                    bool isNoun = IsPartOfSpeech(word, "noun");

                    string partOfSpeech = null;

                    if (isNegativeWord || isPositiveWord)
                        partOfSpeech = GetPartOfSpeech(word);

                    // Words with no lexicon part of speech fall back to the dictionary, looked up
                    // with the original uncleaned text, and finally to "?".
                    if (partOfSpeech == null)
                        partOfSpeech = GetDictionaryPartOfSpeech(originalWord);

                    if (partOfSpeech == null)
                        partOfSpeech = "?";

                    Console.WriteLine(string.Format("Word '{0}':{1}:{2}", word, partOfSpeech, isPositiveWord ? "Positive" : isNegativeWord ? "Negative" : "Neutral"));

                    if (uniqueWords.ContainsKey(word)) continue;
                    uniqueWords.Add(word, word);
                }
            }
        }

        /// <summary>
        /// Each headline goes through ProcessHeadline, which takes the same lock again; the lock is
        /// re-entrant on the same thread, so this does not block.
        /// </summary>
        public HeadlinesSentiment ProcessHeadlines(Headlines headlines)
        {
            lock (this)
            {
                HeadlinesSentiment hs = new HeadlinesSentiment();

                foreach (Headline headline in headlines)
                {
                    HeadlineSentiment hs2 = ProcessHeadline(headline);
                    hs.Add(hs2);
                }

                return hs;
            }
        }

        private bool IsNegativeWord(string word)
        {
            if (negativeLexicon.ContainsKey(word)) return true;
            return false;
        }

        private bool IsPositiveWord(string word)
        {
            if (positiveLexicon.ContainsKey(word)) return true;
            return false;
        }

        /// <summary>
        /// A lexicon entry's stored part of speech is compared ignoring case; otherwise the word
        /// dictionary decides whether the word is known with that part of speech.
        /// </summary>
        private bool IsPartOfSpeech(string word, string partOfSpeech)
        {
            if (word == null || partOfSpeech == null) return false;

            if (positiveLexicon.ContainsKey(word) && partOfSpeech.Equals(positiveLexicon[word].PartOfSpeech, StringComparison.OrdinalIgnoreCase)) return true;
            if (negativeLexicon.ContainsKey(word) && partOfSpeech.Equals(negativeLexicon[word].PartOfSpeech, StringComparison.OrdinalIgnoreCase)) return true;
            if (wordDictionary.ContainsKeyAs(word, partOfSpeech)) return true;

            return false;
        }

        /// <summary>
        /// The positive lexicon takes precedence when a word is in both; the result can be null if
        /// the entry has no part of speech set.
        /// </summary>
        private string GetPartOfSpeech(string word)
        {
            if (positiveLexicon.ContainsKey(word)) return positiveLexicon[word].PartOfSpeech;
            else if (negativeLexicon.ContainsKey(word)) return negativeLexicon[word].PartOfSpeech;

            return null;
        }

        /// <summary>
        /// When a word has several parts of speech, the first match in the order adjective, adverb,
        /// noun, verb, conjunction is returned.
        /// </summary>
        private string GetDictionaryPartOfSpeech(string word)
        {
            if (!wordDictionary.ContainsKey(word)) return null;

            if (wordDictionary.ContainsKeyAs(word, "adjective")) return "adjective";
            if (wordDictionary.ContainsKeyAs(word, "adverb")) return "adverb";
            if (wordDictionary.ContainsKeyAs(word, "noun")) return "noun";
            if (wordDictionary.ContainsKeyAs(word, "verb")) return "verb";
            if (wordDictionary.ContainsKeyAs(word, "conjunction")) return "conjunction";

            return null;
        }

        /// <summary>
        /// Rejects a word if any of these symbols appears anywhere in it, for example "s&amp;p" or
        /// "50%".
        /// </summary>
        private bool Keep(string word)
        {
            string[] badWords = new string[] { "/", "%", ";", "$", ">", "+", "?", "_", "#", "&" };

            foreach (string badWord in badWords)
            {
                if (word.Contains(badWord)) return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only printable ASCII from space (32) to 127; accented letters are removed rather
        /// than replaced.
        /// </summary>
        private string CleanASCII(string s)
        {
            var result = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c > 127) continue;
                if (c < 32) continue;
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>
        /// Removes every occurrence of these characters anywhere in the word, so "\"gains,\""
        /// becomes "gains".
        /// </summary>
        private string Clean(string word)
        {
            string[] removeWords = new string[] { "\"", "?", "~", "|", ":", "," };

            foreach (string removeWord in removeWords)
            {
                word = word.Replace(removeWord, null);
            }

            return word;
        }

        /// <summary>
        /// Strips at most one leading and one trailing occurrence of each character, in list order,
        /// so "'[up]'" loses the quotes and then the brackets but "''up" keeps one quote.
        /// </summary>
        private string CleanStartsWithEndsWith(string word)
        {
            string[] removeWords = new string[] { "'", "`", "[", "]", "!" };

            foreach (string removeWord in removeWords)
            {
                if (word.StartsWith(removeWord)) word = word.Substring(1);
                if (word.EndsWith(removeWord)) word = word.Substring(0, word.Length - 1);
            }

            return word;
        }

        /// <summary>
        /// Rejects words that begin or end with a dot, tilde or digit, such as "q3" or "rose."
        /// after cleaning.
        /// </summary>
        private bool KeepStartsWithEndsWith(string word)
        {
            string[] removeWords = new string[] { ".", "~", "1", "2", "3", "4", "5", "6", "7", "8", "9", "0" };

            foreach (string removeWord in removeWords)
            {
                if (word.StartsWith(removeWord)) return false;
                if (word.EndsWith(removeWord)) return false;
            }

            return true;
        }

        /// <summary>
        /// Uses double.TryParse with the current culture, so forms like "1,000" may be treated as
        /// numbers depending on the culture settings.
        /// </summary>
        private bool IsNumber(string word)
        {
            double result = double.NaN;
            return double.TryParse(word, out result);
        }
    }
}
