// Stand-in for the Simbox client library, which can't be had here. It talks to no device: it keeps
// the log callback, and derives the machine id from the SimStore device id it is given.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Simbox.Client
{
	public static class SimboxManager
	{
		public delegate void LogWriteCallback(String message);

		private static LogWriteCallback logWriteCallback = null;
		private static ushort deviceId = 0;

		public static void RegisterLogWriteCallback(LogWriteCallback callback)
		{
			logWriteCallback = callback;
		}

		public static void InitDeviceId(String simStoreDeviceId, double simStoreDeviceVersion)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				deviceId = BitConverter.ToUInt16(sha1.ComputeHash(Encoding.UTF8.GetBytes(simStoreDeviceId)), 0);
			}
		}

		public static ushort GetDeviceId()
		{
			return deviceId;
		}

		public static void LogWrite(String message)
		{
			if (logWriteCallback != null)
			{
				logWriteCallback(message);
			}
		}
	}
}
