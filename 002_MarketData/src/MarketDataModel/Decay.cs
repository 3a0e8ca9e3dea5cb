/*
 * Builds a table of per-day factors that shrink geometrically by a seed rate for a set number of
 * days and then stay flat. Every constructor and CreateDecay overload ends in the three-argument
 * CreateDecay. That method stores seed, days and applyDays, rebuilds the array, and then calls the
 * virtual PostProcess hook so a subclass can adjust the finished table.
 */
using System;
using System.Text;

namespace MarketData.MarketDataModel
{
    public class Decay
    {
        private int days;
        private int applyDays;
        private float[] decays;
        private float seed;
        private const float SEED = 0.0116f;

        /// <summary>
        /// Argument order differs between the two: this constructor takes days first, while
        /// CreateDecay takes the factor first.
        /// </summary>
        public Decay (int days, float factor, int applyDays)
        {
            CreateDecay(factor, days, applyDays);
        }
        public Decay(int days, float factor)
        {
            CreateDecay(factor, days, days);
        }
        public Decay(int days)
        {
            CreateDecay(SEED, days, days);
        }

        public float this[int day]
        {
            get
            {
                return decays[day];
            }
            set
            {
                decays[day] = value;
            }
        }

        public int Count
        {
            get
            {
                return decays.Length;
            }
        }

        public void Reverse()
        {
            float[] newDecays = new float[decays.Length];
            for (int i = 0; i < decays.Length; i++)
            {
                newDecays[i] = decays[decays.Length - i - 1];
            }
            decays = newDecays;
        }

        /// <summary>
        /// Returns a reversed copy as doubles and leaves the stored order unchanged, unlike
        /// Reverse, which replaces the array.
        /// </summary>
        public double[] ToDoubleReverse()
        {
            double[] returns = new double[decays.Length];
            for (int i = 0; i < decays.Length; i++)
                returns[i] = decays[decays.Length - i - 1];
            return returns;
        }

        /// <summary>
        /// Keeps the current seed and applyDays; only the length changes.
        /// </summary>
        public void CreateDecay(int days)
        {
            CreateDecay(seed, days);
        }

        public void CreateDecay(float seed, int days)
        {
            CreateDecay(seed, days, applyDays);
        }

        public void CreateDecay(float seed, int days, int applyDays)
        {
            this.seed = seed;
            this.days = days;
            this.applyDays = applyDays;
            decays = new float[days];
            // Example with seed 0.1, days 4 and applyDays 2: the table is [0.9, 0.81, 0.81, 0.81].
            // With applyDays 0 every entry is 1, and with days 0 the array is empty.
            if (days > 0)
            {
                decays[0] = 1;
                if (applyDays > 0)
                    decays[0] -= seed;
                for (int i = 1; i < days; i++)
                {
                    if (i < applyDays)
                        decays[i] = (1 - seed) * decays[i - 1];
                    else
                        decays[i] = decays[i - 1];
                }
            }
            this.PostProcess();
        }

        public virtual void PostProcess()
        {
        }

        public float Seed
        {
            get
            {
                return seed;
            }
        }

        public int Days
        {
            get
            {
                return days;
            }
        }

        public int ApplyDays
        {
            get
            {
                return applyDays;
            }
        }

        /// <summary>
        /// Each factor is followed by a carriage return and a line feed.
        /// </summary>
        public String ToString()
        {
            StringBuilder retVal = new StringBuilder();
            Int32 days = this.Count;
            char[] delimiter = {'\r', '\n'};
            for (int i = 0; i < days; i++)
            {
                retVal.Append(this[i].ToString()).Append(delimiter);
            }
            return retVal.ToString();
        }


    }
}
