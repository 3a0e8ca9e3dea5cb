/*
 * Holds one purchase lot, or a hypothetical proforma lot, of a symbol. The inputs are symbol,
 * trade date, price, shares and type, and DividendRiskParityGenerator fills in the derived values.
 * ToString and FromString round-trip the lot through a pipe-delimited record of twelve fields in a
 * fixed order.
 */
using System;
using System.Text;


namespace MarketData.DividendRiskParity
{
  // Dividend Shares Price Exposure Div Wgt Div $ Weight Gain/Loss Gain/Loss %
  public class DividendRiskParityPosition
  {
    /// <summary>
    /// The generator leaves proforma lots out of the days-since-traded figure and uses the first
    /// one to estimate added dividend income.
    /// </summary>
    public enum PositionType { Position, Proforma }

    public string Symbol { get; set; }

    public DateTime TradeDate { get; set; }

    public double PurchasePrice { get; set; }

    public double Shares { get; set; }

    public double Exposure { get; set; }

    /// <summary>
    /// Percent points weighted by this lot's share of total exposure.
    /// </summary>
    public double WeightedDividendPercent { get; set; }

    public double DividendPayment { get; set; }

    public double Weight { get; set; }

    public double GainLoss { get; set; }

    /// <summary>
    /// A fraction: 0.1 means a 10% gain.
    /// </summary>
    public double GainLossPercent { get; set; }

    public double CurrentPrice { get; set; }

    public PositionType TypeOfPosition { get; set; }

    /// <summary>
    /// Any value other than Position renders as "Proforma".
    /// </summary>
    public string TypeOfPositionAsString { get { if (PositionType.Position.Equals(this.TypeOfPosition)) return "Position"; return "Proforma"; } }

    /// <summary>
    /// The field order here must match the token indices read in FromString.
    /// </summary>
    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();

      stringBuilder.Append(this.Symbol).Append("|");
      // ToShortDateString and DateTime.Parse both use the current culture, so a round trip relies
      // on the same culture at both ends.
      stringBuilder.Append(this.TradeDate.ToShortDateString()).Append("|");
      stringBuilder.Append(this.PurchasePrice).Append("|");
      stringBuilder.Append(this.Shares).Append("|");
      stringBuilder.Append(this.Exposure).Append("|");
      stringBuilder.Append(this.WeightedDividendPercent).Append("|");
      stringBuilder.Append(this.DividendPayment).Append("|");
      stringBuilder.Append(this.Weight).Append("|");
      stringBuilder.Append(this.GainLoss).Append("|");
      stringBuilder.Append(this.GainLossPercent).Append("|");
      stringBuilder.Append(this.CurrentPrice).Append("|");
      stringBuilder.Append(this.TypeOfPositionAsString);

      return stringBuilder.ToString();
    }

    public static DividendRiskParityPosition FromString(string strString)
    {
      DividendRiskParityPosition dividendRiskParityPosition = new DividendRiskParityPosition();
      string[] tokens = strString.Split(new char[] { '|' });

      // Returns null unless there are exactly twelve fields, so a pipe inside the symbol makes the
      // record unreadable.
      if (12 != tokens.Length)
        return null;

      dividendRiskParityPosition.Symbol = tokens[0];
      // A malformed number or date throws a FormatException rather than returning null.
      dividendRiskParityPosition.TradeDate = DateTime.Parse(tokens[1]);
      dividendRiskParityPosition.PurchasePrice = double.Parse(tokens[2]);
      dividendRiskParityPosition.Shares = double.Parse(tokens[3]);
      dividendRiskParityPosition.Exposure = double.Parse(tokens[4]);
      dividendRiskParityPosition.WeightedDividendPercent = double.Parse(tokens[5]);
      dividendRiskParityPosition.DividendPayment = double.Parse(tokens[6]);
      dividendRiskParityPosition.Weight = double.Parse(tokens[7]);
      dividendRiskParityPosition.GainLoss = double.Parse(tokens[8]);
      dividendRiskParityPosition.GainLossPercent = double.Parse(tokens[9]);
      dividendRiskParityPosition.CurrentPrice = double.Parse(tokens[10]);
      // Any text other than exactly "Position" becomes Proforma.
      if ("Position".Equals(tokens[11]))
        dividendRiskParityPosition.TypeOfPosition = PositionType.Position;
      else
        dividendRiskParityPosition.TypeOfPosition = PositionType.Proforma;

      return dividendRiskParityPosition;
    }
  }
}
