namespace MarketData.Numerical
{
    /// <summary>
    /// Returns the numeric value used to place an item into a bin.
    /// </summary>
    public interface IBinValueExtractor
    {
        double BinValue();
    }
}
