using System;
using System.Collections.Generic;
using Microsoft.Win32;   // Registry
using System.Runtime.InteropServices;  // MarshalAs & UnmanagedType
using System.Collections;  // Hashtable
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;       // Process class
using Simbox.Client;


namespace NetLicenses
{
	public class LicensedInstallationInformation
    {
        public LicensedInstallationInformation(
			String aProduct, 
			PayloadMacro aSpecificPayload,
			System.Version aFirstVersion,
			String aRegKey, 
			String aRegValue,
			String alternativeSimboxDevice,
			String aLicensesRegistryKey,
			String aLicensesRegistryValue,
			[MarshalAs(UnmanagedType.U1)] bool aUseLegacyLicenseFormat
			)
        {
            UseLegacyLicenseFormat = aUseLegacyLicenseFormat;
            LicensesRegistryKey = aLicensesRegistryKey;
            LicensesRegistryValue = aLicensesRegistryValue;
            UseAlternativeSimboxDevice = alternativeSimboxDevice;
            Product = aProduct;
			FirstVersionWithSimStoreBasedHardwareId = aFirstVersion;
            VersionRegistryKey = aRegKey;
            VersionRegistryValue = aRegValue;
			IsInstalled = false;
			SpecificPayload = aSpecificPayload;
        }

		public LicensedInstallationInformation() { }

        public PayloadMacro SpecificPayload;
        public String Product;
        public System.Version FirstVersionWithSimStoreBasedHardwareId;
        public String VersionRegistryKey;
        public String VersionRegistryValue;
        public String UseAlternativeSimboxDevice;
        public String LicensesRegistryKey;
        public String LicensesRegistryValue;
        public bool UseLegacyLicenseFormat;
		public bool IsInstalled;
    }

	public partial class Licenses : IDisposable
	{
		public List<LicensedInstallationInformation> LicensedInstallationInformationList;
		public List<Package> PackagesThatRequireCorrectPayload;

        // The singleton object
        private static Licenses instance = null;

        // The native license interface object
        private unsafe NativeLicenseHandle* licenses = null;

		// until 10.2 we used the hardware rnd as machine id
		// from 10.2 we used simstore device id as machine id
		// the client type dongles requires the legacy machine id
		// so until all customers have upgraded to 10.2+ and updated their client dongles, 
		// we should use legacy mode when the product uses client type dongle
        private ushort noMachineId = 0;
        private ushort simboxHardwareId = 0;
		private ushort simStoreDeviceId = 0;

		public bool UseLegacyHardwareIdWhenActivating = false;
        public String UseAlternativeSimboxDevice = "";
		
		/// <summary>
		/// Maps an alternative device name to its machine id. Names that are not present resolve to
		/// 0.
		/// </summary>
		private Dictionary<String, ushort> alternativeDeviceIdReverseLut = new Dictionary<String, ushort>();

		private int state;

		// Filename for payloads
		private static String simMan3ScenarioFilenameAllUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+ "\\SimSW\\payloads.txt";
		private static String simMan3ScenarioFilenameAllUsersZalrevel = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)+ "\\Zalrevel Medical\\SimSW\\payloads.txt";
		// Zalrevel specific subfolder in registry. Note the registration code only can write to HKLM, i.e. all users.
		private static String subkey = @"SOFTWARE\Zalrevel Medical\SimSW";
		// Registry entries form update mechanism
		private static String virtualStoreRegKey = @"Software\Classes\VirtualStore\MACHINE\" + @"SOFTWARE\Zalrevel Medical\SimMan 3G";
		private static String allLicensesRegKey = "LICENSES";
		private static String packageLicensesRegKey = "LICENSES_";
		private static String upgradeCodeRegKey = "UpgradeCode";
		private static String newPackagesRegKey = "NEW_PACKAGES";
		private static String removePackagesRegKey = "REMOVE_PACKAGES";
		private static String packageNameLicensesRegKey = "PACKAGE_NAME_";
		private static String legacyMachineIdRegKey = "SYSRND";
        private static String simStoreDeviceIdKey = "INITIAL";

		// The destructor
		virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) 
		{
			if(disposing) 
			{
				// Dispose of the object by releasing the native resource
				close();
			}
		}

		/// <summary>
		/// Throws until init has run; there is exactly one instance per process.
		/// </summary>
		public static Licenses get()
		{
			if(Licenses.instance == null)
			{
				throw new Exception("You need to call Licenses::init first");
			}

			return Licenses.instance;
		}

		/// <summary>
		/// The Simbox logging callback and device id are set up before the instance is created. A
		/// second call throws, even when the first Licenses has been disposed.
		/// </summary>
		public static void init(String aSimStoreDeviceId, double aSimStoreDeviceVersion, SimboxManager.LogWriteCallback logCallback)
		{
			if(Licenses.instance != null)
			{
				throw new Exception("You may only call Licenses::init once");
			}
            SimboxManager.RegisterLogWriteCallback(logCallback);
            SimboxManager.InitDeviceId(aSimStoreDeviceId, aSimStoreDeviceVersion);

            Licenses.instance = new Licenses();
		}

		public static String returnCodeToString(ReturnCode code)
		{
			switch(code)
			{
			    case ReturnCode.Ok: return "success";

				case ReturnCode.KeyInUse: return "key is already in use";

				case ReturnCode.Expiration: return "key has expired";
				case ReturnCode.Host: return "key is for another machine";
				case ReturnCode.Program: return "key is for another program";
				case ReturnCode.Server: return "key is for a license server";
				case ReturnCode.UnknownMacro: return "upgrade program to a newer version";
				case ReturnCode.SignatureBad: return "broken key";

					// === Server timeouts and errors ===
                case ReturnCode.Unreachable: return "activation server did not respond";

                case ReturnCode.Rejected: return "activation server rejected the key";

				default: return "unknown error";
			}
		}

		public String getPackageNameFromFileName(String fileName)
		{   
            String retVal;
			// Prefixes are tested in order, so a name matching several of them takes the first
			// match.
			if(fileName.StartsWith("trauma1") || fileName.StartsWith("saps10Trauma1"))
			{                
				retVal = packageToString(Package.SimMan3Scenario_260);
			}            
			else if(fileName.StartsWith("emergency1") || fileName.StartsWith("saps10Emergency1"))
			{
				retVal = packageToString(Package.SimMan3Scenario_257);
			}
            else if (fileName.StartsWith("nlnVol2PatientCase"))
            {
                retVal = packageToString(Package.SimMan3Scenario_256);
            }
            else if (fileName.StartsWith("nlnVol1"))
            {
                retVal = packageToString(Package.SimMan3Scenario_255);
            }
            else if (fileName.StartsWith("aclsVol1x"))
            {
                retVal = packageToString(Package.SimMan3Scenario_290);
            }
			else
			{
                retVal = "Unknown package";
			}
            return retVal;
		}

		public String packageToString(PayloadMacro payload, Package package) 
		{
            String infix = "";
			// The payload is appended only for packages in PackagesThatRequireCorrectPayload.
			// Example: " (X)" with X being the payload.
			if(PackagesThatRequireCorrectPayload.Contains(package))
			{
                infix = " (" + payload + ")";					
			}
            return packageToString(package)+infix;
		}

		public String productToString(String product)
		{
			if(product == "rawsr")
			{
				return "Resusci Anne";
			}
			else if(product == "saps")
			{
                return "SimMan 3G";
            }
			else if(product == "LLEAP")
			{
                return "LLEAP";
            }
			else if(product == "AlsIA") 
			{
                return "ALS Instructor Application";
            }

			// Unknown product codes are returned unchanged.
			return product;
		}

        private unsafe void close()
		{
			// The native object is destroyed and then its memory is freed. The pointer is set to
			// null afterwards so that a second close does nothing.
			if(licenses != null)
			{
				Licenses.delete_(licenses);
				Licenses.operator_delete(licenses);
				licenses = null;
			}
		}

		// Add a key.
		// The origin parameter is just a way to encode the callers intent into the licensing system log file, untrusted input
		public ReturnCode addKey(String key, String origin)
		{
			// Uses the machine id chosen by getMachineId at the time of the call.
			return addKey(key, origin, (ushort)getMachineId());
		}

        // Remove all keys associated with current machine
        public unsafe void deleteAllKeys()
        {
            licenses->deleteAllKeys();
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool needNewPackagesMerge()
		{
			// Check our Simmann files to see if installer has updated license keys for us
			RegistryKey Simman = Registry.LocalMachine.OpenSubKey(subkey);

			if (Simman == null)
			{
                GC.KeepAlive(this);
                return false;
			}

			String tmpStr;

			// Determine if keys must be added
			tmpStr = (String)Simman.GetValue(newPackagesRegKey);
			if (tmpStr != null && !(tmpStr.Length == 0))
			{
                GC.KeepAlive(this);
                return true;
			}

			// Determine if keys must be deleted
			tmpStr = (String)Simman.GetValue(removePackagesRegKey);
			if (tmpStr != null && !(tmpStr.Length == 0))
			{
                GC.KeepAlive(this);
                return true;
			}

			return false;
		}
		
        [return: MarshalAs(UnmanagedType.U1)]
        public bool newPackagesMerge() // Inserts all newPackages in our license file and removes the pending entries from registry
		{
            uint tmpUint;
			int j, k;

			RegistryKey Simman = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, /* writable */ false);

			if (Simman == null)
			{
				throw new Exception("Licenses::newPackagesMerge() expected registry key was not found");
			}

			Boolean hasChanges = false;
			String tmpStr;

			// Delete and add keys
			tmpStr = (String)Simman.GetValue(newPackagesRegKey);
			if (tmpStr != null && !(tmpStr.Length == 0))
			{
				hasChanges = true;
				String[] stringList = tmpStr.Split(';');
				for (j = 0; j < stringList.Length; j++)
				{
					// Each substring must hold 4 ',' separated fields
					String[] stringListInner = stringList[j].Split(',');
					// Entries without exactly four fields (key, acquired id, activation code,
					// name) are skipped without any message, as are entries with an empty key.
					if (stringListInner.Length != 4)
                        continue;

					String key = stringListInner[0];
					if (key.Length == 0)
                        continue;

					String programAcquiredId = stringListInner[1];
					String cleanProgramAcquiredId = "";
					// Dashes are stripped so that an acquired id typed with separators can still
					// be compared against a freshly generated activation code.
					for (k = 0; k < programAcquiredId.Length; k++)
                        if (programAcquiredId[k] != '-')
							cleanProgramAcquiredId += programAcquiredId[k];

					String activationCode = stringListInner[2];
					Boolean IsLegacyMachineId = false;
					Boolean IsLegacyLegacyMachineId = false;

					// The code is compared against one generated with each known machine id in
					// turn, and the first match decides which id the key is stored under.
					if (string.Compare(cleanProgramAcquiredId, generateActivationCode(key, noMachineId)) == 0)
					{
						// Good guess, do nothing
                    }
					else if (string.Compare(cleanProgramAcquiredId, generateActivationCode(key, simStoreDeviceId)) == 0)
					{
						IsLegacyMachineId = true;
					}
					else if (string.Compare(cleanProgramAcquiredId, generateActivationCode(key, simboxHardwareId)) == 0)
					{
						IsLegacyLegacyMachineId = true;
					}					
					else
					{
						// Bad activation code. Add the key with noMachineId, user can hold it for later use.
						// Do nothing
					}

					{
						String name = stringListInner[3];

						ushort tmpMachineId = noMachineId;
						if (IsLegacyMachineId) {
							tmpMachineId = simStoreDeviceId;
						} else if (IsLegacyLegacyMachineId) {
							tmpMachineId = simboxHardwareId;
						}
						
						// The key has to be added before activate is called with the same machine
						// id, since activation works on a key that already exists.
						addKey(key, "User", tmpMachineId);

						activate(activationCode, name, tmpMachineId);
					}
				}
			}

			// Delete and remove keys
			tmpStr = (String)Simman.GetValue(removePackagesRegKey);
			if (tmpStr != null && !(tmpStr.Length == 0))
			{
				hasChanges = true;
				String[] stringList = tmpStr.Split(';');
				for (j = 0; j < stringList.Length; j++)
				{
					String key = stringList[j];
					tmpUint = 0;
					try
					{
						// A parse failure or a zero id skips the entry. A negative number becomes
						// a large unsigned id after the cast.
						tmpUint = (uint)int.Parse(key);
					}
					catch(Exception)
					{
						continue;
					}
					if (tmpUint != 0)
						deleteKeysWithPackageId(tmpUint, true);
				}
			}
			
			// If neither registry value held text, nothing is stored and the pending values are
			// left untouched.
			if (!hasChanges)
			{
				// All is OK, no changes needed. So no get dialog.
				return false;
			}

			// Now store the states
			if (store())
			{
				// Delete our changes
				RegistryKey MySimman = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkey, /* writable */ true);
				if (MySimman == null)
				{
					throw new Exception("Licenses::newPackagesMerge() expected registry key could not be opened for writing");
				}
				MySimman.DeleteValue(newPackagesRegKey, false);
				MySimman.DeleteValue(removePackagesRegKey, false);

                GC.KeepAlive(this);
                return true;
			}
			else
			{
				throw new Exception("Licenses::newPackagesMerge() cannot store license in registry");
			}
		}

		// Dynamic method
		// Get all activated and valid packages with daysRemaing >= 0 
		public Package[] acquirablePackages()
		{
			int i;
            List<Package> packages;
			List<LicenseInfo> all = allPackages();

			packages = new List<Package>();
            
            for (i = 0; i < all.Count; i++)
			{
                LicenseInfo info = all[i];
				// The deleted check skips keys that are still present but marked for removal.
				if(info.validMachine == true && info.activated == true && info.deleted == false && info.daysRemaining >= 0) //The check for deleted should not be needed first we are ignoring removing keys because of an error on another packages. -63, -66, -67
				{
					packages.Add(info.packageId);
				}
			}   
			// Add extra packages
			computeHiddenLicences(packages);

            Package[] packageRetVal = packages.ToArray(); ;
            GC.KeepAlive(this);
            return packageRetVal;
		}
		
		// Dynamic method
		// Get all information on packages
		// payloads == null if we do not want to test for payloads
		public List<LicenseInfo> allPackages()
		{
			return allPackages(null);
		}

        // Will always have problems if there are multiple Simboxes on the same pc,
		// but that is unlikely since we no longer use Smart Card readers for the dongles
		public int getMachineId()
		{
			if(UseLegacyHardwareIdWhenActivating)
			{
				return simStoreDeviceId;
			}
            else if(UseAlternativeSimboxDevice != "")
			{
                GC.KeepAlive(this);
                return getMachineIdFromAlternativeDevice();
			}
			else
			{
				return noMachineId;
			}
		}

		public int getLegacyMachineId()
		{
			return simStoreDeviceId;
		}
		
		public int getMachineIdFromAlternativeDevice()
		{
		    // Unknown device names return 0 instead of throwing.
		    if(alternativeDeviceIdReverseLut.ContainsKey(UseAlternativeSimboxDevice))
			{
                int retVal = alternativeDeviceIdReverseLut[UseAlternativeSimboxDevice];
                GC.KeepAlive(this);
                return retVal;
			}
			else
			{
                GC.KeepAlive(this);
                return 0;
			}			
		}

		// key = the license key
		public String generateActivationCode(String key)
		{
			return generateActivationCode(key, (ushort)getMachineId());
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public bool activate(String activationReply, String whence)
		{
			return activate(activationReply, whence, (ushort)getMachineId());
		}

		// Get a formatted string with all acquirable package ids
		// Example:  7;8;12;34;55;77
		public String getFormattedLicenseString()
		{
			int i;

            String retVal = "";

			Package[] p = acquirablePackages();
			for(i=0; i<p.Length; i++)
			{
				if(i > 0)
				{
					retVal += ";";
				}
                int tmp = (int)p[i];
				retVal += tmp;
			}

            GC.KeepAlive(this);
            return retVal;
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isPackageHidden(Package package)
		{
            // These are exactly the packages that computeHiddenLicences adds.
            switch (package)
            {
                case Package.SimMan3Scenario_266:
                case Package.SimMan3Scenario_267:
                case Package.SimMan3Scenario_268:
                    return true;
                default:
                    break;
            }
			return false;
		}

		// Returns true if the product is installed and the version of the product is 
		// lower than the version defined as the first version to use SimboxDevice based 
		// hardware id for licensing in the LicensedInstallationInformation instance
		// retrieved for the product.
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isProductUsingLegacyHardwareId(String productCode, PayloadMacro payloadMacro)
		{
			String product = getProductFromInfo(productCode, payloadMacro);

            /* Go through the list of license info instances and check if the product matches the given product code */
            bool retVal = false;
			foreach (LicensedInstallationInformation info in LicensedInstallationInformationList)
			{
				if(info.IsInstalled && info.Product.Equals(product))
				{
					System.Version productInstalledVersion = GetLicensedAppVersion(info);
					// Example: installed version 10.1 compared with a first version of 10.2 gives
					// true.
					if (productInstalledVersion != null && productInstalledVersion < info.FirstVersionWithSimStoreBasedHardwareId)
					{
						retVal = true;
						break;
					}
				}
			}
            GC.KeepAlive(this);
            return retVal;
		}

		/// <summary>
		/// Returns the first entry whose Product matches exactly, or null when there is none.
		/// </summary>
		public LicensedInstallationInformation getLicensedInstallationInformation(String product)
		{
            /* Go through the list of license info instances and check if the product matches the given product code */
            LicensedInstallationInformation retVal = null;
			foreach (LicensedInstallationInformation info in LicensedInstallationInformationList)
			{
				if(info.Product == product)
                {
                    retVal = info;
                    break;
                }
			}
            GC.KeepAlive(this);
            return retVal;
		}
		
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isActivated(Package package)
		{
			int i;
			List<LicenseInfo> all = allPackages();

			for(i=0; i<all.Count; i++)
			{
                LicenseInfo info = all[i];
				if(info.packageId == package && info.validMachine == true && info.activated == true && info.deleted == false && info.daysRemaining >= 0)
                {
                    GC.KeepAlive(this);
                    return true;
                }
			}
            GC.KeepAlive(this);
            return false;
		}
		
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isActivated(PayloadMacro payload, Package package)
		{
			int i;
			List<LicenseInfo> all = allPackages();

			for(i=0; i<all.Count; i++) {
                LicenseInfo info = all[i];
				// Like isActivated(Package), but the payload has to match as well.
				if(info.packageId == package && info.payloadMacro == payload && info.validMachine == true && info.activated == true && info.deleted == false && info.daysRemaining >= 0)
                {
                    GC.KeepAlive(this);
                    return true;
                }
			}
            GC.KeepAlive(this);
            return false;
		}

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isPackagePartOfPayload(PayloadMacro payload, Package package)
		{
			int i;
			List<LicenseInfo> all = allPackages();

			for(i=0; i<all.Count; i++) 
			{
                LicenseInfo info = all[i];
				// Ignores whether the key is activated or valid; it only checks whether the
				// package and payload pair exists.
				if(info.packageId == package && info.payloadMacro == payload)
                {
                    GC.KeepAlive(this);
                    return true;
                }
			}
            GC.KeepAlive(this);
            return false;
        }

		#region Software update

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLicensedAppInstalled(LicensedInstallationInformation info)
		{
            bool retVal = GetLicensedAppVersion(info) != null;
            GC.KeepAlive(this);
            return retVal;
		}

		/// <summary>
		/// A VersionRegistryKey starting with '@' is a folder under Program Files (x86), then under
		/// Program Files, and the version comes from the ProductVersion of the file named by
		/// VersionRegistryValue. Otherwise the version is read from an HKLM value. Any exception is
		/// logged to debug output and gives null.
		/// </summary>
		public System.Version GetLicensedAppVersion(LicensedInstallationInformation info)
		{
			String regkey_binpath = null;
			String version_filePath = null;
			RegistryKey regkey = null;
			String version_value = null;
			System.Version retVal = null;
			Exception excp = null;
			System.Version versionNumber = null;
		    System.Diagnostics.FileVersionInfo fv = null;

			try
			{
				if (info != null)
				{
					if (info.VersionRegistryKey.StartsWith("@"))
					{
						// Search in program files x86
						regkey_binpath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), info.VersionRegistryKey.Substring(1));
						if (!System.IO.Directory.Exists(regkey_binpath))
						{
							// Search in program files
							regkey_binpath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), info.VersionRegistryKey.Substring(1));
						}

						if (!System.IO.Directory.Exists(regkey_binpath))
						{
							return null;
						}

						version_filePath = System.IO.Path.Combine(regkey_binpath, info.VersionRegistryValue);

						if (!System.IO.File.Exists(version_filePath))
						{
							return null;
						}

						fv = System.Diagnostics.FileVersionInfo.GetVersionInfo(version_filePath);

                        // System.Version throws on a ProductVersion that is not plain dotted
                        // numbers; the catch below then turns that into null.
                        retVal = new System.Version(fv.ProductVersion);
                    }
					else
					{
						regkey = Registry.LocalMachine.OpenSubKey(info.VersionRegistryKey, false);
						if (regkey != null)
						{
							// A missing value makes GetValue return null, and the ToString call
							// then throws; the catch turns this into null.
							version_value = regkey.GetValue(info.VersionRegistryValue).ToString();

							versionNumber = new System.Version(version_value);

                            retVal = versionNumber;
						}
					}
				}
			}
			catch (Exception e)
			{
				excp = e;
				System.Diagnostics.Debug.WriteLine(excp.ToString());
			}
			return retVal;
		}

		#endregion
		
		// Are there possible hidden keys that we should add to the returned array of keys
		private void computeHiddenLicences(List<Package> packages)
		{
			Boolean attemptToAddHiddenPackage;
			Boolean addIslLicense = packages.Contains(Package.SimMan3Standard);
			Boolean package_Scripted_Ws_Points = packages.Contains(Package.SimMan3Scenario_263);
			Boolean package_Fall_Dent_Pelv = packages.Contains(Package.SimMan3Scenario_265);
			Boolean addScenarioAllPackage = false;


			RegistryKey Simman = Registry.LocalMachine.OpenSubKey(subkey);

			if (Simman != null)
			{
				String upgradeCode = (String)Simman.GetValue(upgradeCodeRegKey);
				// Only a one-character upgrade code equal to 'P' counts; any other value or length
				// is ignored.
				if (upgradeCode != null && upgradeCode.Length == 1)
				{
					if (upgradeCode[0] == 'P')
					{
						addScenarioAllPackage = true;
					}
				}
			}

			if(addIslLicense)
			{
				// If the user has a ISL license and a ScenarioAllPackage license
				// then the package ScriptedWsAndPr + FallDentPelv must be added as a hidden package.
				attemptToAddHiddenPackage = addScenarioAllPackage;
				if (attemptToAddHiddenPackage)
				{
					packages.Add(Package.SimMan3Scenario_266);                    
				}
			}
			else if (package_Scripted_Ws_Points == true || package_Fall_Dent_Pelv == true)
			{
				attemptToAddHiddenPackage = true;
			}
			else
			{            
				attemptToAddHiddenPackage = false;
			}


			if(attemptToAddHiddenPackage)
			{
				// If the user has a ScenarioAllPackage license
				// then the scenario "A Day at the race" must be added as a hidden package.
				if (addScenarioAllPackage)
				{
					packages.Add(Package.SimMan3Scenario_267);
				}
			}

			// This condition matches attemptToAddHiddenPackage && (addIslLicense ?
			// addScenarioAllPackage : true), so 268 is added independently of 267.
			if (package_Scripted_Ws_Points == true || package_Fall_Dent_Pelv == true || (addIslLicense && addScenarioAllPackage))
			{
				// If the user has at least one of the scripted-ws-and-points-Scen, 
				// fall-dent-pelv-scen licenses or the ISL (addIslLicense) and ScenarioAllPackage (addScenarioAllPackage) licenses,
				// then the package ScriptedWsAndPr + FallDentPelv + A Day at the race must be added as a hidden package.
				// addScenarioAllPackage & addIslLicense are removed since that also will add all scenarios.
				packages.Add(Package.SimMan3Scenario_268);
			}
		}


		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
