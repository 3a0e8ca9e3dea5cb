/*
 * Describes one swing setup for a symbol: its candle date and high, stop price, entry and close
 * dates, and one of four swing types. ToString writes the setup as one CSV row whose columns
 * follow Header. An entryDate equal to the epoch marks a setup not yet entered, and both date
 * columns then print as question marks.
 */
using System;
using System.Text;
using MarketData.Utils;

namespace MarketData.MarketDataModel
{
	public class SwingTrade
	{
		public enum TypeOfSwing { Long, Short, LongBand, ShortBand };

		public SwingTrade() { }

		#region Properties

		private String symbol;
		public String Symbol
		{
			get { return symbol; }
			set { symbol = value; }
		}

		private DateTime candleDate;
		public DateTime CandleDate
		{
			get { return candleDate; }
			set { candleDate = value; }
		}
		

		private double candleHigh;
		public double CandleHigh
		{
			get { return candleHigh; }
			set { candleHigh = value; }
		}
		

		private double stopPrice;
		public double StopPrice
		{
			get { return stopPrice; }
			set { stopPrice = value; }
		}
		

		private DateTime entryDate;
		public DateTime EntryDate
		{
			get { return entryDate; }
			set { entryDate = value; }
		}
		

		private DateTime closeDate;
		public DateTime CloseDate
		{
			get { return closeDate; }
			set { closeDate = value; }
		}
		

		private TypeOfSwing swingType;
		public TypeOfSwing SwingType
		{
			get { return swingType; }
			set { swingType = value; }
		}

		#endregion
		
		/// <summary>
		/// The column order matches ToString, which writes CloseDate before EntryDate.
		/// </summary>
		public static string Header { 
			get { 
				return "Symbol,SwingType,CandleDate,CandleHigh,StopPrice,CloseDate,EntryDate";
			} 
		}
		
		public override string ToString()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append(symbol).Append(",");
			// Writes the enum name for each of the four defined types, and ? for any other value
			// cast to TypeOfSwing.
			switch (swingType) 
			{
				case TypeOfSwing.Long:
					buffer.Append("Long").Append(",");
					break;
				case TypeOfSwing.LongBand:
					buffer.Append("LongBand").Append(",");
					break;
				case TypeOfSwing.Short:
					buffer.Append("Short").Append(",");
					break;
				case TypeOfSwing.ShortBand:
					buffer.Append("ShortBand").Append(",");
					break;
				default:
					buffer.Append("?,");
					break;				
			}
			buffer.Append(Utility.DateTimeToStringMMHDDHYYYY(candleDate)).Append(",");
			// Prices are fixed at five decimals, so 12.5 prints as 12.50000.
			buffer.Append(String.Format("{0:0.00000}",candleHigh)).Append(",");
			buffer.Append(String.Format("{0:0.00000}",stopPrice)).Append(",");
			// Only entryDate is checked; once an entry exists, closeDate prints whatever value it
			// holds.
			if(Utility.IsEpoch(entryDate))
				buffer.Append("?,?");
			else 
			{
				buffer.Append(Utility.DateTimeToStringMMHDDHYYYY(closeDate)).Append(",");
				buffer.Append(Utility.DateTimeToStringMMHDDHYYYY(entryDate));
			}
			
			return buffer.ToString();
		}
	}
}
