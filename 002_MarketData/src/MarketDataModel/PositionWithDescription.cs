/*
 * Extends a position with a company name and a free-text description, copying four of the
 * position's values.
 */
namespace MarketData.MarketDataModel
{
    public class PositionWithDescription : Position
    {

        public PositionWithDescription() { }
        public PositionWithDescription( Position position, string companyName, string description )
        {
            // If the position or the description is null, nothing is copied and every property
            // keeps its default. A null company name is accepted.
            if (null == position || null == description)
                return;
            this.Symbol = position.Symbol;
            this.Shares = position.Shares;
            this.MarketValue = position.MarketValue;
            this.Exposure = position.Exposure;
            this.Description = description;
            this.CompanyName = companyName;
        }

        public string Description { get; set; }
        public string CompanyName { get; set; }
    }
}
