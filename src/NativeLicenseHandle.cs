using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NetLicenses
{
	/* The native license object: the GCHandle of the list of stored keys */
	internal struct NativeLicenseHandle
	{
		public IntPtr keysHandle;

		public List<StoredKey> Keys
		{
			get { return (List<StoredKey>)GCHandle.FromIntPtr(keysHandle).Target; }
		}

		public void deleteAllKeys()
		{
			Keys.Clear();
		}
	}

	/* A stored license key and its activation reply */
	internal class StoredKey
	{
		public LicenseInfo info;
		public String activationReply;
	}
}
