using System;
using System.Runtime.InteropServices;

namespace NetLicenses
{
	/* The information that is associated with a SimBox scenario package license key */
	public struct LicenseInfo
	{
		public Package packageId;
		public String key;
		public String programCode;
		public Boolean activated;
		public int year, month, day;
		public int daysRemaining;
		public Boolean validMachine;
		// Legacy
		public Boolean validLegacyMachine;
		public Boolean deleted;
		public UInt16 machineId;
		// Optional information extracted from .txt file name
		public PayloadMacro payloadMacro;
	}
}
