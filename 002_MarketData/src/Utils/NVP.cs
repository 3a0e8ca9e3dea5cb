/*
 * Holds one name/value pair and converts it to and from the text "name=value".
 */
using System;
using System.Linq;
using System.Text;
namespace MarketData.Utils
{
    public class NVP
    {
        public NVP(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Splits on '=' and joins everything after the first '=' back together, so "url=a=b" gives
        /// Name "url" and Value "a=b". Null, or text without '=', leaves both properties null. Only
        /// the two-part case trims the value.
        /// </summary>
        public NVP(string nvpString)
        {
            if (nvpString == null)
                return;

            string[] nvp = nvpString.Split('=');

            if (nvp.Length < 2)
                return;

            Name = nvp[0].Trim();

            if (2 == nvp.Length)
                Value = nvp[1].Trim();
            else
            {
                StringBuilder strValue = new StringBuilder();
                for (int i = 1; i < nvp.Length; ++i)
                {
                    strValue.Append(nvp[i]);

                    if (i < nvp.Length - 1)
                        strValue.Append("=");
                }

                Value = strValue.ToString();
            }
        }

        /// <summary>
        /// Converts Value with Convert.ChangeType, so "42" becomes int 42. A failed or impossible
        /// conversion returns default(T) instead of throwing.
        /// </summary>
        public T Get<T>()
        {
            T result = default(T);

            try
            {
                result = (T)Convert.ChangeType(Value, typeof(T));
            }
            catch
            {
                result = default(T);
            }

            return result;
        }

        public string Name
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public override string ToString()
        {
            StringBuilder strNVP = new StringBuilder();
            strNVP.Append(Name).Append("=").Append(Value);
            return strNVP.ToString();
        }
    }
}
