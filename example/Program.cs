/*
 * Tries each command-line argument as a license key, printing the result and activation code for
 * each, then writes the key list to the registry and prints every stored package with its expiry,
 * days left and activation state.
 */
using System;
using NetLicenses;

namespace Example
{
	/* Adds the license keys given as arguments, stores them and lists the stored packages */
	class Program
	{
		static void Main(String[] args)
		{
			// init has to run before get; the lambda is the log callback, so library log lines
			// appear here prefixed with "log: ".
			Licenses.init("example-device", 1.0, message => Console.WriteLine("log: " + message));
			Licenses licenses = Licenses.get();

			foreach (String key in args)
			{
				ReturnCode result = licenses.addKey(key, "Example");
				Console.WriteLine(key + ": " + Licenses.returnCodeToString(result) + ", activation code " + licenses.generateActivationCode(key));
			}
			// Prints False when the registry write fails; the keys then stay only in memory.
			Console.WriteLine("stored: " + licenses.store());

			foreach (LicenseInfo info in licenses.allPackages())
			{
				Console.WriteLine(licenses.packageToString(info.payloadMacro, info.packageId) + " for " + licenses.productToString(info.programCode)
					+ ", valid until " + info.year + "-" + info.month + "-" + info.day + " (" + info.daysRemaining + " days), activated: " + info.activated);
			}
			Console.WriteLine("acquirable packages: " + licenses.getFormattedLicenseString());
			licenses.Dispose();
		}
	}
}
