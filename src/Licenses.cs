/*
 * Keeps a list of license keys, each checked against an RSA signature of the activation service,
 * bound to a 16-bit machine id and optionally activated by a signed reply. The private constructor
 * allocates an unmanaged handle whose GCHandle points at the managed list of StoredKey objects. It
 * then replays the semicolon-separated registry value through addKey and activate. A text key goes
 * through parseKey, which checks format, payload, date and signature in that order, before
 * addKey(LicenseInfo) refuses duplicates. store writes the keys not marked deleted and only then
 * purges deleted ones, while allPackages adds days remaining and machine-match flags to each entry
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Simbox.Client;

namespace NetLicenses
{
	public partial class Licenses
	{
		// The activation service's public key; keys and activation replies carry its signature
		private static String activationServicePublicKey = "<RSAKeyValue><Modulus>nZnoXu05aT1H1z/9XkxlawsMl3B0hlKVPCF9jPHMNoZaDXPiO+3EkV6udq6RU8rcB3ktyqGhPtxnmMTMgCpjAob/+p+tWIEtyTX6swsGOc1/A4MTYH3xcyd6QXljYvnn76e6QLLY6cN5v2zqr5EV/tmW2S46TAz5dRu7b2YfCPE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		// The host fills the lists; stored keys are loaded from the registry and count only while
		// their signature verifies
		private unsafe Licenses()
		{
			LicensedInstallationInformationList = new List<LicensedInstallationInformation>();
			PackagesThatRequireCorrectPayload = new List<Package>();
			simStoreDeviceId = SimboxManager.GetDeviceId();

			// The key list lives in managed memory and is reached only through the GCHandle in
			// keysHandle; delete_ frees that GCHandle and operator_delete frees this block.
			licenses = (NativeLicenseHandle*)Marshal.AllocHGlobal(sizeof(NativeLicenseHandle));
			licenses->keysHandle = GCHandle.ToIntPtr(GCHandle.Alloc(new List<StoredKey>()));

			RegistryKey Simman = Registry.LocalMachine.OpenSubKey(subkey);
			// With no registry subkey the object starts with an empty key list and the legacy
			// hardware id keeps its default.
			if (Simman == null)
			{
				return;
			}
			// A missing value gives 0; a stored number above 65535 makes Convert.ToUInt16 throw.
			simboxHardwareId = Convert.ToUInt16(Simman.GetValue(legacyMachineIdRegKey, 0));

			// Each entry: key,machineId,activationReply
			String tmpStr = (String)Simman.GetValue(allLicensesRegKey, "");
			// RemoveEmptyEntries drops empty segments from doubled or trailing ';'. An entry like
			// "K,7," still has three fields, because Split(',') keeps the empty reply.
			foreach (String entry in tmpStr.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				String[] fields = entry.Split(',');
				ushort machineId;
				// Malformed entries are skipped without a log line.
				if (fields.Length != 3 || !ushort.TryParse(fields[1], out machineId))
				{
					continue;
				}
				// Reloaded keys are verified again, so an entry that has expired or fails its
				// signature is logged and not stored.
				addKey(fields[0], "Registry", machineId);
				if (fields[2].Length > 0)
				{
					// Runs after addKey because activate only searches keys already in the list.
					activate(fields[2], "Registry", machineId);
				}
			}
		}

		private static unsafe void delete_(NativeLicenseHandle* handle)
		{
			GCHandle.FromIntPtr(handle->keysHandle).Free();
		}

		private static unsafe void operator_delete(void* memory)
		{
			Marshal.FreeHGlobal((IntPtr)memory);
		}

		public String packageToString(Package package)
		{
			return package.ToString();
		}

		// A key reads PROGRAM-PACKAGE-PAYLOAD-YYYYMMDD-SIGNATURE
		private ReturnCode addKey(String key, String origin, ushort machineId)
		{
			ReturnCode result = parseKey(key, machineId);
			SimboxManager.LogWrite("Licenses::addKey from " + origin + ": " + returnCodeToString(result));
			return result;
		}

		private ReturnCode parseKey(String key, ushort machineId)
		{
			// Standard base 64 has no '-', so a well-formed key such as "saps-260-1-20991231-SIG"
			// splits into exactly five fields.
			String[] fields = key.Split('-');
			uint packageId;
			int payload;
			DateTime date;
			// Every format error, including an impossible date like 20991340, is reported as
			// SignatureBad.
			if (fields.Length != 5 || !uint.TryParse(fields[1], out packageId) || !int.TryParse(fields[2], out payload)
				|| !DateTime.TryParseExact(fields[3], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
			{
				return ReturnCode.SignatureBad;
			}
			// Payload and expiry are checked before the signature, so an unsigned key can still
			// report UnknownMacro or Expiration.
			if (!Enum.IsDefined(typeof(PayloadMacro), payload))
			{
				return ReturnCode.UnknownMacro;
			}
			// Both sides are midnight dates, so a key dated today is still accepted and is refused
			// from the next day on.
			if (date < DateTime.Today)
			{
				return ReturnCode.Expiration;
			}
			// The signed text is everything before the last '-', e.g. "saps-260-1-20991231".
			if (!verifySignature(key.Substring(0, key.LastIndexOf('-')), fields[4]))
			{
				return ReturnCode.SignatureBad;
			}

			LicenseInfo info = new LicenseInfo();
			info.packageId = (Package)packageId;
			info.key = key;
			info.programCode = fields[0];
			info.year = date.Year;
			info.month = date.Month;
			info.day = date.Day;
			info.machineId = machineId;
			info.payloadMacro = (PayloadMacro)payload;
			return addKey(info);
		}

		// Stores a key whose signature is already checked
		internal unsafe ReturnCode addKey(LicenseInfo info)
		{
			// A key counts as a duplicate only with the same text, the same machine id and no
			// deleted flag. A deleted copy doesn't block re-adding, and the same key for another
			// machine id is a separate entry.
			foreach (StoredKey stored in licenses->Keys)
			{
				if (stored.info.key == info.key && stored.info.machineId == info.machineId && !stored.info.deleted)
				{
					return ReturnCode.KeyInUse;
				}
			}
			StoredKey newKey = new StoredKey();
			newKey.info = info;
			licenses->Keys.Add(newKey);
			return ReturnCode.Ok;
		}

		// The RSA (PKCS#1 v1.5, SHA-256) signature of the activation service, in base 64
		private static bool verifySignature(String text, String signature)
		{
			try
			{
				using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
				{
					rsa.FromXmlString(activationServicePublicKey);
					// Convert.FromBase64String throws FormatException on text that isn't base 64,
					// and the catch turns that into false.
					return rsa.VerifyData(Encoding.ASCII.GetBytes(text), "SHA256", Convert.FromBase64String(signature));
				}
			}
			catch (FormatException)
			{
				return false;
			}
		}

		// The first 8 bytes of the SHA-1 of key and machine id, as 16 hex digits
		private String generateActivationCode(String key, ushort machineId)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				// The id is appended as decimal text: key "K" with machine id 7 hashes "K7".
				// BitConverter.ToString gives "AB-CD-…" in upper case, and removing the dashes
				// leaves 16 hex digits.
				byte[] hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(key + machineId));
				return BitConverter.ToString(hash, 0, 8).Replace("-", "");
			}
		}

		// The reply activates the first stored key of the machine whose activation code it signs
		private unsafe bool activate(String activationReply, String whence, ushort machineId)
		{
			bool result = false;
			// The reply is checked as a signature over each candidate key's activation code in
			// list order. The break means one reply activates at most one key.
			foreach (StoredKey stored in licenses->Keys)
			{
				if (stored.info.machineId == machineId && !stored.info.activated && !stored.info.deleted
					&& verifySignature(generateActivationCode(stored.info.key, machineId), activationReply))
				{
					stored.info.activated = true;
					// The reply is kept so store can write it and the constructor can replay it on
					// the next load.
					stored.activationReply = activationReply;
					result = true;
					break;
				}
			}
			SimboxManager.LogWrite("Licenses::activate from " + whence + ": " + (result ? "activated" : "not activated"));
			return result;
		}

		private unsafe void deleteKeysWithPackageId(uint packageId, bool markAsDeleted)
		{
			// All keys with this package id are flagged. With markAsDeleted true they stay in
			// memory until a successful store purges them, otherwise they are removed at once.
			foreach (StoredKey stored in licenses->Keys)
			{
				if ((uint)stored.info.packageId == packageId)
				{
					stored.info.deleted = true;
				}
			}
			if (!markAsDeleted)
			{
				licenses->Keys.RemoveAll(stored => (uint)stored.info.packageId == packageId);
			}
		}

		// Writes the keys that are not deleted to the registry and drops the deleted ones
		public unsafe bool store()
		{
			List<String> entries = new List<String>();
			foreach (StoredKey stored in licenses->Keys)
			{
				if (!stored.info.deleted)
				{
					// A key without an activation reply gives a trailing comma, e.g. "K,7,", which
					// the constructor reads back as an empty reply.
					entries.Add(stored.info.key + "," + stored.info.machineId + "," + stored.activationReply);
				}
			}
			try
			{
				using (RegistryKey Simman = Registry.LocalMachine.CreateSubKey(subkey))
				{
					Simman.SetValue(allLicensesRegKey, String.Join(";", entries));
				}
			}
			catch (Exception e)
			{
				// Nothing is purged on failure, so deleted keys stay flagged and a later store can
				// write again.
				System.Diagnostics.Debug.WriteLine(e.ToString());
				return false;
			}
			// Purging only after the write succeeds keeps memory and registry consistent.
			licenses->Keys.RemoveAll(stored => stored.info.deleted);
			return true;
		}

		// payloads == null if we do not want to test for payloads
		public unsafe List<LicenseInfo> allPackages(List<PayloadMacro> payloads)
		{
			List<LicenseInfo> all = new List<LicenseInfo>();
			foreach (StoredKey stored in licenses->Keys)
			{
				LicenseInfo info = stored.info;
				// Null keeps every key; an empty list keeps none.
				if (payloads != null && !payloads.Contains(info.payloadMacro))
				{
					continue;
				}
				// Expired keys are still returned, with a negative count: a key dated three days
				// ago gives -3, one dated today gives 0.
				info.daysRemaining = (new DateTime(info.year, info.month, info.day) - DateTime.Today).Days;
				// The two flags are independent, so an entry may match the current id, the legacy
				// id, both or neither.
				info.validMachine = info.machineId == getMachineId();
				info.validLegacyMachine = info.machineId == getLegacyMachineId();
				all.Add(info);
			}
			return all;
		}

		private String getProductFromInfo(String productCode, PayloadMacro payloadMacro)
		{
			// With no payload, or no installation entry for it, the product code itself is
			// returned; otherwise the first entry with that payload supplies the product.
			if (payloadMacro != PayloadMacro.None)
			{
				foreach (LicensedInstallationInformation info in LicensedInstallationInformationList)
				{
					if (info.SpecificPayload == payloadMacro)
					{
						return info.Product;
					}
				}
			}
			return productCode;
		}
	}
}
