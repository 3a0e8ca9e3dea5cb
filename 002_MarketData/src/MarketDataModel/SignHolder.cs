/*
 * Tracks the last two nonzero values fed to it, so a caller can tell when their sign flips.
 */
namespace MarketData.MarketDataModel
{
    public class SignHolder
    {
        public enum SignValue { Positive = 0, Negative,Undefined };
        double currentValue;
        double previousValue;

        public SignHolder()
        {
            currentValue = previousValue = 0.0;
        }

        /// <summary>
        /// A zero is not stored; it only copies current into previous. After SetValue(3),
        /// SetValue(-2), SetValue(0), both values are -2 and SignChange turns false.
        /// </summary>
        public void SetValue(double value)
        {
            if (value == 0)
            {
                previousValue = currentValue;
            }
            else
            {
                previousValue = currentValue;
                currentValue = value;
            }
        }

        /// <summary>
        /// True only when one value is strictly negative and the other strictly positive; a zero on
        /// either side, as at construction, never counts.
        /// </summary>
        public bool SignChange
        {
            get
            {
                if (previousValue<0 && currentValue > 0)
                    return true;
                else if (previousValue>0 && currentValue<0)
                    return true;

                return false;
            }
        }

        public double PreviousValue
        {
            get { return previousValue; }
        }

        public double CurrentValue
        {
            get { return currentValue; }
        }
        public string GetValueString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append("[").Append(previousValue).Append("->").Append(currentValue).Append("]");
            return(sb.ToString());
        }
    }
}
