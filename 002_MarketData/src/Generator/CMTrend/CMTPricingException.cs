/*
 * Holds a symbol with its pricing exception count, and converts it to and from a name/value pair
 * collection.
 */
using MarketData.Utils;

namespace MarketData.Generator.CMTrend
{
    public class CMTPricingException
    {
        public CMTPricingException()
        {

        }

        public CMTPricingException(CMTPricingException pricingException)
        {
            Symbol = pricingException.Symbol;
            ExceptionCount = pricingException.ExceptionCount;
        }

        public CMTPricingException(string symbol, int exceptionCount)
        {
            Symbol = symbol;
            ExceptionCount = exceptionCount;
        }

        public string Symbol { get; set; }
        public int ExceptionCount { get; set; }

        public virtual NVPCollection ToNVPCollection()
        {
            NVPCollection nvpCollection = new NVPCollection();
            // Symbol must be set before this call, since calling ToString on a null string throws.
            nvpCollection.Add(new NVP("Symbol", Symbol.ToString()));
            nvpCollection.Add(new NVP("ExceptionCount", ExceptionCount.ToString()));
            return nvpCollection;
        }

        public static CMTPricingException FromNVPCollection(NVPCollection nvpCollection)
        {
            CMTPricingException result = new CMTPricingException();
            // Reads back the two keys ToNVPCollection writes, converting ExceptionCount to an int.
            NVPDictionary nvps = nvpCollection.ToDictionary();
            result.Symbol = nvps["Symbol"].Get<string>();
            result.ExceptionCount = nvps["ExceptionCount"].Get<int>();
            return result;
        }
    }
}
