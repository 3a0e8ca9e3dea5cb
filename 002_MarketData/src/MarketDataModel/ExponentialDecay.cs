using System.Linq;

using MarketData.Numerical;

namespace MarketData.MarketDataModel
{
    /// <summary>
    /// Builds one weight per sample position from squared distance to the end plus a spread term.
    /// The indexer is valid only after Prime.
    /// </summary>
    public class ExponentialDecay
    {
        private double[] decays = null;

        public ExponentialDecay() { }
        public double this[int sample] { get { return decays[sample]; } }

        public void Prime(float[] samples, double deviations = 2.0)
        {
            double[] values = new double[samples.Length];
            decays = new double[samples.Length];
            double sigma = Numerics.StdDev(ref samples);
            for (int sample = 0, invSample=samples.Length; sample < samples.Length; sample++, invSample--)
            {
                // The first sample gets n*n and the last gets 1, each plus deviations times the
                // standard deviation. For example, n=3, sigma=0 gives 9, 4, 1.
                values[sample] = invSample * invSample + deviations * sigma;
            }
            double maxValue = values.Max();
            double minValue = values.Min();
            for (int sample = 0; sample < samples.Length; sample++)
            {
                // Each value is divided by (max - min). Samples keep their order, and the scale
                // depends on the spread between the first and last value.
                decays[sample] = values[sample] * (100 / (maxValue - minValue)) / 100;
            }

            return;
        }

    }
}
