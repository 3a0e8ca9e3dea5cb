/*
 * Reads a list of securities from a text file, one per line, as a symbol and a name separated by
 * the first comma. LoadSecurities parses each line character by character and appends a Security
 * for each line that has text after the comma. Lines with no comma, or with nothing after it, are
 * dropped. Both classes are internal to the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
    class SecurityList : List<Security >
    {
        public SecurityList()
            : base()
        {
        }

        /// <summary>
        /// A name that starts with a double quote is read up to the next quote, and anything after
        /// that quote is ignored. An unquoted name takes the rest of the line verbatim, commas
        /// included, so ABC,Foo, Inc gives the name Foo, Inc. Symbols and names are not trimmed,
        /// and duplicates are kept. Returns true whenever it finishes; a file that cannot be opened
        /// throws out of the method.
        /// </summary>
        public bool LoadSecurities(string strPathFileName)
        {
            System.IO.StreamReader file = System.IO.File.OpenText(strPathFileName);
            string line;
            while ((line = file.ReadLine()) != null)
            {
                string strSymbol;
                string strName;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                Char ch;
                int i = 0;
                //seek out symbol terminated by comma
                sb = new System.Text.StringBuilder();
                for (i= 0; i < line.Length; i++)
                {
                    ch = line[i];
                    if (ch == Constants.CH_COMMA)
                    {
                        break;
                    }
                    sb.Append(ch);
                }
                // Skips the comma. A line with no comma leaves i at Length + 1; such a line, like one
                // ending right after the comma, is skipped.
                i++;
                if (i >= line.Length)
                    continue;
                strSymbol = sb.ToString();
                sb = new StringBuilder();


                Char chPrev = ch = line[i];
                // An opening quote with no closing quote takes everything to the end of the line.
                if (Constants.CH_DOUBLEQUOTE == chPrev)   //Starts with quote -- seek for end quote. (not embedded) 
                {
                    i++; //get past initial quote
                    while (i < line.Length)
                    {
                        ch = line[i];
                        if (ch == chPrev )
                            break;
                        sb.Append(ch);
                        i++;
                    }
                    //dont' bother with closing quote
                }
                else
                {
                    while (i < line.Length)
                    {
                        ch = line[i++];
                        sb.Append(ch);
                    }

                }

                strName = sb.ToString();
                Security security = new Security(strSymbol, strName);
                Add(security);

            }
            return true;

        }
    }


    /// <summary>
    /// Plain symbol and name pair; the default constructor leaves both null.
    /// </summary>
    class Security
    {
        string symbol;
        string name;

        public Security()
        {

        }

        public Security( string symbol, string name)
        {
            this.symbol = symbol;
            this.name = name;

        }

        public string Symbol
        {
            set { this.symbol = value; }
            get { return this.symbol; }
        }

        public string Name
        {
            set { this.name = value; }
            get { return this.name; }
        }
    }
}
