using System;

namespace MarketData.Numerical
{
    /// <summary>
    /// Carries four test results, H, PValue, KSStat and CriticalValue, as plain read-write
    /// properties over private fields; the Serializable attribute lets instances pass through .NET
    /// serialization.
    /// </summary>
    [Serializable]
    public class KSTest
    {
        int h;
        double pValue;
        double ksStat;
        double criticalValue;

        /// <summary>
        /// Leaves every field at its default, 0 or 0.0, for callers that set the properties
        /// afterwards.
        /// </summary>
        public KSTest()
        {

        }
        public KSTest(int h, double pValue, double ksStat, double criticalValue)
        {
            this.h = h;
            this.pValue = pValue;
            this.ksStat = ksStat;
            this.criticalValue = criticalValue;
        }

        public int H
        {
            get { return h; }
            set { h = value; }
        }

        public double PValue
        {
            get { return pValue; }
            set { pValue = value; }
        }

        public double KSStat
        {
            get { return ksStat; }
            set { ksStat = value; }
        }

        public double CriticalValue
        {
            get { return criticalValue; }
            set { criticalValue = value; }
        }
    }
}
