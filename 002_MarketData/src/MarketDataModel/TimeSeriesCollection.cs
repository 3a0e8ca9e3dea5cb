using System.Collections.Generic;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// A series of TimeSeriesElement, newest first as the data access classes return it.
    /// </summary>
    public class TimeSeriesCollection : List<TimeSeriesElement>
    {
        public TimeSeriesCollection() { }
        public TimeSeriesCollection(List<TimeSeriesElement> elements) : base(elements) { }

        /// <summary>
        /// The values in list order.
        /// </summary>
        public float[] ToFloat()
        {
            float[] values = new float[Count];
            for (int index = 0; index < Count; index++) values[index] = (float)this[index].Value;
            return values;
        }
    }
}
