/*
 * ThreadHelper that also carries a CompanyProfile, so one object gives a worker both its profile
 * and the event it must set.
 */
using MarketData.MarketDataModel;
using System.Threading;

namespace MarketData.Helper
{
	public class CompanyProfileThreadHelper:ThreadHelper
	{
		public CompanyProfile CompanyProfile { get; set; } = null;

		public CompanyProfileThreadHelper() : base ()
		{
		}
		public CompanyProfileThreadHelper(CompanyProfile companyProfile, ManualResetEvent resetEvent) : base()
		{
			CompanyProfile = companyProfile;
			ResetEvent = resetEvent;
		}
	}
}
