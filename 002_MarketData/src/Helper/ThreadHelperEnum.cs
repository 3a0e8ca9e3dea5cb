/*
 * Holds one named constant, MaxThreads, whose value is 25.
 */
namespace MarketData.Helper
{
    public enum ThreadHelperEnum
    {
        MaxThreads = 25,
    }
}
