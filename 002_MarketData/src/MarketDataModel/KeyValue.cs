/*
 * A plain pair of strings, settable after construction or through the two-argument constructor;
 * neither is checked for null.
 */
namespace MarketData.MarketDataModel
{
    public class KeyValue
    {
        public KeyValue() { }
        public KeyValue(string key, string value) 
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
