/*
 * Breaks HTML-like text into the runs of text found between a '>' and the next '<', and looks up
 * values in that list by a nearby label. GetSections does the splitting: each '>' starts a call to
 * ScanSection, which reads up to the next '<' and returns the trimmed text, so the result is an
 * ordered list in which an empty string marks two touching tags. Most Locate methods share one
 * path: find the label with IndexOf, cut the input one character earlier so the preceding '>'
 * makes the label the first entry, split with GetSections, check that first entry against the
 * label, then walk forward past filler entries. GetItemsInSection and GetAllItemsInSections
 * instead cut out whole raw tag spans by name, with a ref index carrying the search position from
 * call to call. All methods are static and share no state; most catch exceptions and return null,
 * so null stands for both "not found" and "failed".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MarketDataLib.Utility
{
    /// <summary>
    /// Breaks string input into sections based on > && <.
    /// 
    /// This breaks input apart into a list which contains text
    /// between < && >. ONLY FOR < => content sections.
    /// </summary>
    /// <remarks>
    /// This can be used to scan web page content.
    /// </remarks>
    public class Sections
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        private Sections()
        {
        }

        /// <summary>
        /// Gets the next section with the given name, starting at the search index.
        /// </summary>
        /// <param name="sectionName">Name of the entire section (maybe table</param>
        public static string GetItemsInSection(string strInput, string sectionName, ref int searchIndex)
        {
            // The tag is matched by prefix only, so attributes after the name are allowed and any
            // longer tag name that begins with sectionName also matches.
            string startTable = "<" + sectionName;
            string endTable = "</" + sectionName;
            int idx = strInput.IndexOf(startTable, searchIndex);
            if (-1 == idx)
            {
                // On a miss, searchIndex is set to -1 as well as returning null, so a caller must
                // test the return value before reusing searchIndex, since IndexOf with a negative
                // start throws.
                searchIndex = -1;
                return null;
            }

            // The closing tag used is the first one after the start, so a nested section of the
            // same name ends at the inner close.
            int endIdx = strInput.IndexOf(endTable, idx);

            if (-1 == endIdx)
            {
                searchIndex = -1;
                return null;
            }

            // searchIndex now points just past the closing name, at the '>' of a tag such as
            // "</td>", so the next call resumes after this section.
            searchIndex = endIdx + endTable.Length;

            // The length adds one character past the closing name to take in its '>'. For
            // "<td>5</td>" with sectionName "td": idx 0, endIdx 5, length 5 + 4 + 1 = 10, giving
            // the whole "<td>5</td>", and searchIndex becomes 9.
            string strTable = strInput.Substring(idx, endIdx - idx + endTable.Length + 1);

            if (string.IsNullOrEmpty(strTable))
            {
                return null;
            }

            return strTable;
        }

        /// <summary>
        /// Collects every raw section of the given name in document order by calling
        /// GetItemsInSection until it returns null; an input with no match gives an empty list, not
        /// null.
        /// </summary>
        public static List<string> GetAllItemsInSections(string strInput, string sectionName)
        {
            int searchStartIndex = 0;
            List<string> listSections = new List<string>();

            while (true)
            {
                string tableSection = GetItemsInSection(strInput, sectionName, ref searchStartIndex);
                if (null == tableSection)
                {
                    break;
                }
                listSections.Add(tableSection);
                // The extra step moves past the '>' that searchIndex was left on. For
                // "<td>1</td><td>2</td>" the second search starts at 10 and the result is
                // ["<td>1</td>", "<td>2</td>"].
                searchStartIndex++;
            }
            return listSections;
        }

        /// <summary>
        /// Breaks apart an input string into sections of code.
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        public static List<string> GetSections(string strInput)
        {
            try
            {
                List<string> sections = new List<string>();
                int idx = 0;
                string section = null;

                // Null input returns null before any scanning; any exception below also ends in
                // null through the catch.
                if (null == strInput) return null;

                while (idx < strInput.Length)
                {
                    char ch = strInput[idx];

                    //
                    // Look for start of a section.
                    //
                    if ('>' == ch)
                    {
                        //
                        // Start scanning for content until we reach an end.
                        //
                        section = ScanSection(strInput, ref idx);
                        // Empty strings from touching tags are kept as entries; only null and
                        // ":??" are dropped, and callers count positions with these empties in
                        // place. "<tr><td>AAPL</td><td> 1.5 </td></tr>" yields ["", "AAPL", "",
                        // "1.5", ""].
                        if (null != section && !":??".Equals(section))
                        {

                            //
                            // Remove some tags.
                            //
                            if (section.Contains("&amp;"))
                            {
                                // "&amp;" is replaced first, so "&amp;nbsp;" turns into "&nbsp;"
                                // and then into a space below.
                                section = section.Replace("&amp;", "&");
                            }
                            // Both quote entities become a single quote character; any entity not
                            // listed here stays as text.
                            if (section.Contains("&quot;"))
                            {
                                section = section.Replace("&quot;", "'");
                            }
                            if (section.Contains("&#039;"))
                            {
                                section = section.Replace("&#039;", "'");
                            }
                            if (section.Contains("&mdash;"))
                            {
                                section = section.Replace("&mdash;", "-");
                            }
                            if (section.Contains("&nbsp;"))
                            {
                                section = section.Replace("&nbsp;", " ");
                            }

                            sections.Add(section);
                        }
                    }

                    // ScanSection has already left idx just past the '<' that ended the section,
                    // so this increment also skips the character after it, normally the first
                    // letter of a tag name.
                    idx++;
                }

                return sections;

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Flattens a section and removes items that are empty.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public static List<string> FlattenSection(List<string> section)
        {
            // Only exact empty strings are removed; null items and whitespace-only items are kept,
            // and a null list throws.
            List<string> items = new List<string>();

            foreach (string item in section)
            {
                if ("".Equals(item))
                {
                    continue;
                }

                items.Add(item);
            }

            return items;
        }

        public static bool FindInSections(List<string> sections, string startsWith, int startingIndex, ref int indexOfItem, bool findExact = true)
        {
            // The search runs forward from startingIndex; indexOfItem is written only on a match,
            // so it keeps its old value when false is returned.
            for (int idx = startingIndex; idx < sections.Count; idx++)
            {
                // With findExact false a prefix match is enough; the exact test below runs in both
                // modes, so an exact match is accepted either way.
                if (!findExact && sections[idx].StartsWith(startsWith))
                {
                    indexOfItem = idx;
                    return true;
                }

                if (sections[idx].Equals(startsWith))
                {
                    indexOfItem = idx;
                    return true;
                }
            }

            return false;
        }

        public static bool FindInSectionsReverse(List<string> sections, string startsWith, int startingIndex, ref int indexOfItem, bool findExact = true)
        {
            // Mirrors FindInSections, walking toward index 0; startingIndex must be below
            // sections.Count or the first access throws.
            for (int idx = startingIndex; idx >= 0; idx--)
            {
                if (!findExact && sections[idx].StartsWith(startsWith))
                {
                    indexOfItem = idx;
                    return true;
                }

                if (sections[idx].Equals(startsWith))
                {
                    indexOfItem = idx;
                    return true;
                }
            }

            return false;
        }

        public static string ScanSectionsFindStartWithReturnIndexAfter(List<string> sections, string startsWith, int indexAfter)
        {
            if (null == sections || 0 == sections.Count) return null;

            int idx = 0;
            while (idx < sections.Count)
            {
                string item = sections[idx];
                // Null and empty entries are passed over while looking for the anchor, but
                // indexAfter still counts raw positions, empties included.
                if (null == item || "".Equals(item))
                {
                    idx++;
                    continue;
                }

                if (item.StartsWith(startsWith))
                {
                    // With ["", "Price", "", "12.3"], startsWith "Price" and indexAfter 2, the
                    // anchor is at 1 and "12.3" at 3 is returned; an offset past the end throws
                    // ArgumentOutOfRangeException here.
                    return sections[idx + indexAfter];
                }

                idx++;
            }

            return null;
        }

        /// <summary>
        /// Reads every iterator-th section from startIndex after the label, stopping at the end of
        /// the list, an empty entry or "-". With
        /// "&lt;td&gt;Sales&lt;/td&gt;&lt;td&gt;10&lt;/td&gt;&lt;td&gt;12&lt;/td&gt;" and item
        /// "Sales", the sections are ["Sales", "", "10", "", "12"], so startIndex 2 with iterator 2
        /// gives ["10", "12"].
        /// </summary>
        public static List<string> LocateItems(string strInput, string item, int startIndex, int iterator)
        {
            List<string> foundItems = new List<string>();
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                // Starting one character before the label keeps the '>' in front of it, so
                // GetSections makes the label text the first entry; a label at position 0 makes
                // Substring throw and the catch returns null.
                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (0 == sections.Count) return null;
                if (!(sections.Count > startIndex)) return null;

                // If the label does not directly follow a '>', the first entry is text from a
                // later tag and normally fails this test; the empty check is needed because every
                // string contains "".
                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;
                
                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];

                    // An empty entry ends the scan, so iterator has to step over the empties
                    // between values, as in the example above.
                    if ("".Equals(work) || "-".Equals(work))
                    {
                        break;
                    }

                    foundItems.Add(work);

                    startIndex += iterator;

                }

                return foundItems;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Same cut and split as LocateItems, but the whole list is returned with the label text at
        /// index 0 and no check on that first entry.
        /// </summary>
        public static List<string> GetItemSections(string strInput, string item)
        {
            int startIndex = 0;
            List<string> foundItems = new List<string>();
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (0 == sections.Count) return null;
                if (!(sections.Count > startIndex)) return null;                
                
                return sections;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Scans entire section list and gets all occurrences.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static List<string> LocateItems(string strInput, string item)
        {
            int startIndex = 0;
            List<string> foundItems = new List<string>();
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (0 == sections.Count) return null;
                if (!(sections.Count > startIndex)) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    // The label itself and "" are skipped because item contains them, and "-" is
                    // skipped too; an entry of only letters or one containing a space is taken as
                    // the next label and ends the scan; anything else is collected. ["Sales", "",
                    // "10", "", "-", "12", "", "Costs"] gives ["10", "12"].
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work) || "-".Equals(work))
                    {
                    }
                    else if (work.All(char.IsLetter) || work.Contains(" "))
                    {
                        break;
                    }
                    else
                    {
                        foundItems.Add(work);
                    }

                    startIndex++;
                }

                return foundItems;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the index of every entry that contains item as a substring, not only equal ones.
        /// An empty or null list gives null rather than an empty list, and a null entry throws and
        /// becomes null through the catch. ["", "EPS", "", "EPS (ttm)"] with "EPS" gives [1, 3].
        /// </summary>
        public static List<int> LocateAllOccurrences(List<string> sections, string item)
        {
            List<int> foundItems = new List<int>();

            try
            {
                if (null == item) return null;
                if (null == sections || 0 == sections.Count) return null;

                for (int ii = 0; ii < sections.Count; ii++)
                {
                    string work = sections[ii];

                    if (work.Contains(item))
                    {
                        foundItems.Add(ii);
                    }
                }

                return foundItems;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static List<int> LocateAllOccurrences(string strInput, string item)
        {
            try
            {

                // A null result from GetSections reaches the null check in the list overload,
                // which returns null.
                List<string> sections = GetSections(strInput);

                return LocateAllOccurrences(sections, item);

            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Locate the item anywhere in the input search string. 
        /// The item must exist in the string..
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="item"></param>
        /// <param name="maxDepth"></param>
        /// <returns></returns>
        public static string LocateItem(string strInput, string item, int maxDepth)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;
            int depth = 0;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                // Scanning starts at 1 to pass over the label entry.
                startIndex = 1;
                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    // Each filler entry ("", "-", or one starting with "(") counts toward depth,
                    // and going past maxDepth gives null. Any other text, words included, is
                    // returned. ["Beta", "", "1.2"] returns "1.2" with maxDepth 1 but null with
                    // maxDepth 0.
                    if ("".Equals(work) || "-".Equals(work) || work.StartsWith("("))
                    {
                        depth++;
                        if (depth > maxDepth) return null;
                        startIndex++;
                        continue;
                    }
                    else
                    {
                        foundItem = work;
                        break;
                    }
                }

                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// Locate the item anywhere in the input search string. 
        /// The item must exist in the string..
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string LocateItem(string strInput, string item)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    // Skips entries that are part of the label, "", "-", "--" and those starting
                    // with "("; the first entry of only letters or with a space is treated as the
                    // next label and yields null; the first other entry is returned. ["P/E", "",
                    // "(ttm)", "18.5"] gives "18.5", while ["P/E", "", "See note"] gives null.
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work) || "-".Equals(work) || "--".Equals(work) || work.StartsWith("("))
                    {
                    }
                    else if (work.All(char.IsLetter) || work.Contains(" "))
                    {
                        break;
                    }
                    else
                    {
                        foundItem = work;
                        break;
                    }
                    startIndex++;
                }

                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Skips the same filler as LocateItem except "--", but has no label stop, so the first
        /// other entry is returned even when it is a word, such as "Technology" after a "Sector"
        /// label.
        /// </summary>
        public static string LocateItemAcceptAnyText(string strInput, string item)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work) || "-".Equals(work))
                    {
                    }
                    else if (work.StartsWith("("))
                    {

                    }
                    else
                    {
                        foundItem = work;
                        break;
                    }
                    startIndex++;
                }

                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static string LocateItemAcceptAnyTextMinDepth(string strInput, string item, int minIndex)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                // minIndex is an absolute position in the list, with the label at 0; entries below
                // it are passed over even when they hold text. ["Range", "", "10", "", "12"] with
                // minIndex 3 skips "10" and returns "12".
                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work) || "-".Equals(work))
                    {
                    }
                    else if (work.StartsWith("("))
                    {

                    }
                    else if (startIndex < minIndex)
                    {

                    }
                    else
                    {
                        foundItem = work;
                        break;
                    }
                    startIndex++;
                }
                // When nothing was found foundItem is still null, so this call throws and the
                // catch returns null, the same result as finding nothing.
                if (foundItem.Equals("-")) foundItem = null;
                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static string LocateItemMinDepth(string strInput, string item, int minIndex)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                // Like LocateItemAcceptAnyTextMinDepth, but at or past minIndex an entry of only
                // letters or with a space ends the search with null; before minIndex such entries
                // are skipped like any other.
                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work) || "-".Equals(work))
                    {
                    }
                    else if (work.StartsWith("("))
                    {

                    }
                    else if (startIndex < minIndex)
                    {

                    }
                    else if (work.All(char.IsLetter) || work.Contains(" "))
                    {
                        break;
                    }
                    else
                    {
                        foundItem = work;
                        break;
                    }
                    startIndex++;
                }
                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Locate the item anywhere in the input search string. 
        /// The item must exist in the string.
        /// 
        /// The item is the anchor item. Sections are scanned based
        /// on depth.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="item"> item to find, must exist</param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static string LocateItemAtDepth(string strInput, string item, int depth)
        {
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                // depth is a raw offset from the first non-empty entry that starts with item, so
                // empty entries count: ["Open", "", "101.5"] with depth 2 gives "101.5". An offset
                // past the end throws inside the helper and becomes null through the catch.
                foundItem = ScanSectionsFindStartWithReturnIndexAfter(sections, item, depth);


                // A "-" at the target position is reported as null, the same as no value.
                if (null == foundItem || foundItem.Equals("-")) return null;

                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Locate the first item anywhere in the input search string. 
        /// The item must exist in the string..
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string LocateFirstItem(string strInput, string item)
        {
            int startIndex = 0;
            string foundItem = null;
            int idx;

            try
            {
                if (null == item) return null;
                if (null == strInput) return null;

                idx = strInput.IndexOf(item);
                if (-1 == idx) return null;

                strInput = strInput.Substring(idx - 1);

                //
                // Get the sections.
                //
                List<string> sections = GetSections(strInput);

                if (null == sections) return null;
                if (0 == sections.Count) return null;

                if (!item.Contains(sections[0])) return null;
                if ("".Equals(sections[0])) return null;

                while (startIndex < sections.Count)
                {
                    string work = sections[startIndex];
                    // Returns the first entry that is neither empty nor part of the label, with no
                    // other filter, so "-" or a word can be the result.
                    if (item.Contains(work))
                    {
                    }
                    else if ("".Equals(work))
                    {
                    }
                    else 
                    {
                        foundItem = work;
                        break;
                    }
                    startIndex++;
                }
                return foundItem;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        private static string GetItem(string strInput, string item)
        {
            if (null == strInput) return null;

            int idx = strInput.IndexOf(item);
            if (-1 == idx) return null;

            // Unlike the Locate methods, the cut starts at the label itself, and the text is
            // passed to MarketData.Utils.Utility.BetweenString with ">" and "<" as the delimiters.
            strInput = strInput.Substring(idx);
            string value = MarketData.Utils.Utility.BetweenString(strInput, ">", "<");
            return value;
        }


        public static string GetFirstNonEmptyItemInSection(List<string> sections, int startingIndex)
        {
            // A startingIndex at or past the end gives null at once; a negative one throws on the
            // first access.
            if (!(startingIndex < sections.Count)) return null;

            int idx = startingIndex;

            while (idx < sections.Count)
            {
                // Entries are trimmed before the blank test, so whitespace-only entries are
                // skipped and the value comes back without outer spaces; a null entry throws, as
                // nothing here catches it.
                string trimmedItem = sections[idx].Trim();

                if (String.IsNullOrEmpty(trimmedItem))
                {
                    idx++;
                    continue;
                }

                return trimmedItem;
            }
            return null;
        }

        /// <summary>
        /// Scans the content of a section up to the next "<".
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="index">Index of the ">" that starts the section;
        /// scanning begins with the character after it.
        /// </param>
        /// <returns></returns>
        private static string ScanSection(string strInput, ref int index)
        {
            try
            {
                StringBuilder section = new StringBuilder();

                // index arrives on the '>' itself, so it moves past it before reading.
                index++;

                while (index < strInput.Length)
                {
                    char ch = strInput[index++];

                    //
                    // Found end of section.  Return what was created.
                    //
                    if ('<'.Equals(ch))
                    {
                        // The '<' has already been consumed, leaving index just past it; trimming
                        // turns whitespace-only content into "".
                        return section.ToString().Trim();
                    }

                    section.Append(ch);
                }
                // Reaching the end without a '<' returns null, which GetSections drops; index is
                // then equal to strInput.Length, which ends the caller's loop.
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

    }
}
