/*
 * Parses and writes lists of name/value pairs in the form "a=1|b=2". Each such string becomes one
 * NVPCollection, and NVPCollections holds several of them. ToString and ToList rebuild the same
 * text form, so a '|' inside a value splits that value when the text is read back.
 */
using System.Collections.Generic;
using System.Text;

namespace MarketData.Utils
{
    public class NVPCollections : List<NVPCollection>
    {
        public NVPCollections()
        { }

        /// <summary>
        /// Each string becomes one NVPCollection, kept in list order.
        /// </summary>
        public NVPCollections(List<string> nvpCollections)
        {
            foreach (string col in nvpCollections)
                Add(new NVPCollection(col));
        }

        public List<string> ToList()
        {
            List<string> collectionList = new List<string>();
            foreach (NVPCollection col in this)
                collectionList.Add(col.ToString());

            return collectionList;
        }

    }
    
    public class NVPCollection : List<NVP>
    {
        public NVPCollection()
        { }

        /// <summary>
        /// Null or empty text gives an empty collection. Each '|' piece becomes one NVP, so an
        /// empty piece, as in "a=1||b=2", adds a pair whose name and value are null.
        /// </summary>
        public NVPCollection(string nvpCollectionString)
        {
            if (string.IsNullOrEmpty(nvpCollectionString))
                return;

            string[] nvpCollection = nvpCollectionString.Split('|');

            if (nvpCollection == null)
                return;

            for (int i = 0; i < nvpCollection.Length; ++i)
            {
                Add(new NVP(nvpCollection[i]));
            }
        }

        /// <summary>
        /// Keys each pair by its Name. Dictionary.Add throws on a repeated name and on a null name.
        /// </summary>
        public NVPDictionary ToDictionary()
        {
            NVPDictionary dictionary = new NVPDictionary();

            foreach (NVP nvp in this)
                dictionary.Add(nvp.Name, nvp);

            return dictionary;
        }

        public static NVPCollection FromString(string strNVPCollection)
        {
            return new NVPCollection(strNVPCollection);
        }

        /// <summary>
        /// Joins the pairs as "name=value" with '|' between them and no trailing separator; an
        /// empty collection gives "".
        /// </summary>
        public override string ToString()
        {
            StringBuilder nvpCollectionString = new StringBuilder();

            for (int i = 0; i < Count; ++i)
            {
                NVP nvp = this[i];
                nvpCollectionString.Append(nvp.ToString());

                if (i < Count - 1)
                    nvpCollectionString.Append("|");
            }

            return nvpCollectionString.ToString();
        }
    }

}
