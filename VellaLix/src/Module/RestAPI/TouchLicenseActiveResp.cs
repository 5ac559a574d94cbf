/*
 * Licence activation result: a success flag plus expiry text and remaining days.
 */
using log4net;

namespace VellaLix.Module.RestAPI
{
	 public class TouchLicenseActiveResp
	{
		public bool success;
		public string expTime;
		public int effectiveDays;
	}
}
