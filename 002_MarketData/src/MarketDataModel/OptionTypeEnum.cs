/*
 * Tells call options (0) apart from put options (1).
 */
namespace MarketData.MarketDataModel
{
    public enum OptionTypeEnum
    {
        CallOption = 0,
        PutOption = 1
    };
}
