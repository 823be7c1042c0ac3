/*
 * Tests Licenses through one shared instance, created once after pointing MONO_REGISTRY_PATH at a
 * random temporary path. The constructor resets the keys, settings, lists, registry subkey and
 * captured log before each test. Most keys go in through the internal addKey(LicenseInfo) with
 * signatures that don't verify. The tests can therefore cover filtering, machine ids, activation
 * codes, storing, reloading and merging without a signed key. Text keys are checked only for the
 * ways they are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using NetLicenses;
using Simbox.Client;
using Xunit;

namespace NetLicenses.Tests
{
	// init runs once a process, so every test shares this instance and a registry of its own
	public class LicensesTests
	{
		/// <summary>
		/// The registry subkey the tests clear and read back; it has to match the one Licenses
		/// writes, or the reset and the store checks look in the wrong place.
		/// </summary>
		private const String subkey = @"SOFTWARE\Zalrevel Medical\SimSW";
		private static readonly List<String> log = new List<String>();
		/// <summary>
		/// The static initializer runs once, so every test uses this same instance.
		/// </summary>
		private static readonly Licenses licenses = initOnce();

		private static Licenses initOnce()
		{
			// Set before init and before the constructor reads the registry, so all registry
			// access goes to a throwaway location.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			Licenses.init("test-device", 1.0, message => log.Add(message));
			return Licenses.get();
		}

		/// <summary>
		/// xUnit builds a new class instance per test, so this constructor clears the shared state
		/// before every test.
		/// </summary>
		public LicensesTests()
		{
			licenses.deleteAllKeys();
			licenses.UseLegacyHardwareIdWhenActivating = false;
			licenses.UseAlternativeSimboxDevice = "";
			licenses.LicensedInstallationInformationList.Clear();
			licenses.PackagesThatRequireCorrectPayload.Clear();
			// Passing false means a missing subkey doesn't throw.
			Registry.LocalMachine.DeleteSubKeyTree(subkey, false);
			log.Clear();
		}

		// A key as if its signature had verified; the signature part itself is not valid
		private static LicenseInfo storedKey(Package package, PayloadMacro payload, int days, int machineId, bool activated)
		{
			DateTime date = DateTime.Today.AddDays(days);
			LicenseInfo info = new LicenseInfo();
			info.key = "saps-" + (int)package + "-" + (int)payload + "-" + date.ToString("yyyyMMdd") + "-AAAA";
			info.programCode = "saps";
			info.packageId = package;
			info.payloadMacro = payload;
			info.year = date.Year;
			info.month = date.Month;
			info.day = date.Day;
			info.machineId = (ushort)machineId;
			info.activated = activated;
			return info;
		}

		[Fact]
		public void InitRunsOnceAndLogsThroughTheCallback()
		{
			Assert.Same(licenses, Licenses.get());
			// A second init throws and leaves the existing instance in place.
			Assert.Throws<Exception>(() => Licenses.init("other-device", 1.0, null));

			licenses.addKey("not-a-key", "Test");
			// "not-a-key" splits into three fields, so parseKey returns SignatureBad, logged as
			// "broken key"; this is the only log line.
			Assert.Equal(new[] { "Licenses::addKey from Test: broken key" }, log);
		}

		[Fact]
		public void NamesOfResultsProductsAndPackages()
		{
			Assert.Equal("key has expired", Licenses.returnCodeToString(ReturnCode.Expiration));
			Assert.Equal("unknown error", Licenses.returnCodeToString((ReturnCode)99));
			Assert.Equal("SimMan 3G", licenses.productToString("saps"));
			Assert.Equal("other", licenses.productToString("other"));

			licenses.PackagesThatRequireCorrectPayload.Add(Package.SimMan3Scenario_260);
			// The payload is appended only for packages listed in
			// PackagesThatRequireCorrectPayload.
			Assert.Equal("SimMan3Scenario_260 (Child)", licenses.packageToString(PayloadMacro.Child, Package.SimMan3Scenario_260));
			Assert.Equal("SimMan3Scenario_257", licenses.packageToString(PayloadMacro.Child, Package.SimMan3Scenario_257));

			Assert.Equal("SimMan3Scenario_260", licenses.getPackageNameFromFileName("saps10Trauma1.txt"));
			Assert.Equal("Unknown package", licenses.getPackageNameFromFileName("nlnVol3.txt"));
		}

		[Fact]
		public void AddKeyRefusesInOrder()
		{
			// Four fields.
			Assert.Equal(ReturnCode.SignatureBad, licenses.addKey("saps-260-1-20991231", "Test"));
			// Month 13 fails the date parse and is reported as SignatureBad.
			Assert.Equal(ReturnCode.SignatureBad, licenses.addKey("saps-260-1-20991340-AAAA", "Test"));
			// Payload 4 is undefined and is reported before the old date.
			Assert.Equal(ReturnCode.UnknownMacro, licenses.addKey("saps-260-4-20000101-AAAA", "Test"));
			// Expiry is checked before "@@@@" is decoded.
			Assert.Equal(ReturnCode.Expiration, licenses.addKey("saps-260-1-20000101-@@@@", "Test"));
			// A future date reaches verifySignature, where "@@@@" fails base 64 decoding and gives
			// false instead of an exception.
			Assert.Equal(ReturnCode.SignatureBad, licenses.addKey("saps-260-1-20991231-@@@@", "Test"));
			// 128 zero bytes are valid base 64 but don't verify.
			Assert.Equal(ReturnCode.SignatureBad, licenses.addKey("saps-260-1-20991231-" + Convert.ToBase64String(new byte[128]), "Test"));
			Assert.Empty(licenses.allPackages());

			LicenseInfo info = storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 10, 0, false);
			info.deleted = true;
			// A deleted entry doesn't block the next add of the same key.
			Assert.Equal(ReturnCode.Ok, licenses.addKey(info));
			info.deleted = false;
			Assert.Equal(ReturnCode.Ok, licenses.addKey(info));
			Assert.Equal(ReturnCode.KeyInUse, licenses.addKey(info));
			// The same key for another machine id is a separate entry.
			info.machineId = 1;
			Assert.Equal(ReturnCode.Ok, licenses.addKey(info));
		}

		[Fact]
		public void AllPackagesComputesDaysAndMachinesAndFiltersPayloads()
		{
			// The current machine id is 0 here, so machine id 0 stands for this machine and
			// legacyId for the legacy one.
			ushort legacyId = (ushort)licenses.getLegacyMachineId();
			licenses.addKey(storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 10, 0, true));
			licenses.addKey(storedKey(Package.SimMan3Scenario_257, PayloadMacro.Child, -3, legacyId, false));

			List<LicenseInfo> all = licenses.allPackages();
			Assert.Equal(2, all.Count);
			Assert.Equal(Package.SimMan3Scenario_260, all[0].packageId);
			Assert.Equal(10, all[0].daysRemaining);
			Assert.True(all[0].validMachine);
			Assert.False(all[0].validLegacyMachine);
			// A key three days past its date is still listed, with -3 days.
			Assert.Equal(-3, all[1].daysRemaining);
			Assert.False(all[1].validMachine);
			Assert.True(all[1].validLegacyMachine);

			List<LicenseInfo> children = licenses.allPackages(new List<PayloadMacro> { PayloadMacro.Child });
			Assert.Equal(Package.SimMan3Scenario_257, Assert.Single(children).packageId);

			licenses.deleteAllKeys();
			Assert.Empty(licenses.allPackages());
		}

		[Fact]
		public void ActivationCodeFollowsTheMachineId()
		{
			String key = "saps-260-1-20991231-AAAA";
			// Uses the current machine id, 0 here.
			String code = licenses.generateActivationCode(key);
			Assert.Matches("^[0-9A-F]{16}$", code);

			// With the legacy flag on, getMachineId returns the legacy id, so the code changes.
			// The recomputation below checks the hash of key followed by the decimal machine id.
			licenses.UseLegacyHardwareIdWhenActivating = true;
			String legacyCode = licenses.generateActivationCode(key);
			Assert.NotEqual(code, legacyCode);
			using (SHA1 sha1 = SHA1.Create())
			{
				byte[] hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(key + licenses.getMachineId()));
				Assert.Equal(BitConverter.ToString(hash, 0, 8).Replace("-", ""), legacyCode);
			}
		}

		[Fact]
		public void ActivateRefusesRepliesThatDoNotVerify()
		{
			licenses.addKey(storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 10, 0, false));

			// 128 zero bytes don't verify against any stored key's code.
			Assert.False(licenses.activate(Convert.ToBase64String(new byte[128]), "Test"));
			// Text that isn't base 64 returns false instead of throwing.
			Assert.False(licenses.activate("not base 64", "Test"));
			Assert.False(licenses.allPackages()[0].activated);
			// log[0] is the first activate call; the internal addKey writes no log line.
			Assert.Equal("Licenses::activate from Test: not activated", log[1]);
		}

		[Fact]
		public void StoreWritesTheKeysAndTheLoadDropsUnsignedOnes()
		{
			LicenseInfo kept = storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 10, 7, false);
			LicenseInfo deleted = storedKey(Package.SimMan3Scenario_257, PayloadMacro.Adult, 10, 0, false);
			deleted.deleted = true;
			licenses.addKey(kept);
			licenses.addKey(deleted);

			// The deleted key is left out of the registry value and then purged, so only the kept
			// key remains.
			Assert.True(licenses.store());
			// Machine id 7 and an empty reply give "key,7,".
			Assert.Equal(kept.key + ",7,", Registry.LocalMachine.OpenSubKey(subkey).GetValue("LICENSES"));
			Assert.Equal(kept.key, Assert.Single(licenses.allPackages()).key);

			// A second instance reloads the registry. Its "AAAA" signature fails, so the key is
			// dropped and logged from Registry.
			using (Licenses loaded = (Licenses)Activator.CreateInstance(typeof(Licenses), true))
			{
				Assert.Empty(loaded.allPackages());
			}
			Assert.Contains("Licenses::addKey from Registry: broken key", log);
		}

		[Fact]
		public void PendingPackagesAreMerged()
		{
			Assert.False(licenses.needNewPackagesMerge());
			RegistryKey Simman = Registry.LocalMachine.CreateSubKey(subkey);
			Simman.SetValue("NEW_PACKAGES", "");
			// An empty NEW_PACKAGES value needs no merge, and merging it reports false.
			Assert.False(licenses.needNewPackagesMerge());
			Assert.False(licenses.newPackagesMerge());

			licenses.addKey(storedKey(Package.SimMan3Scenario_257, PayloadMacro.Adult, 10, 0, true));
			licenses.addKey(storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 10, 0, true));
			Simman.SetValue("NEW_PACKAGES", "saps-255-1-20991231-AAAA,1234-5678,AAAA,Installer;too,few");
			// Package 257 is removed and 260 stays; the entries "x" and "0" leave both untouched.
			Simman.SetValue("REMOVE_PACKAGES", "257;x;0");
			Assert.True(licenses.needNewPackagesMerge());
			Assert.True(licenses.newPackagesMerge());

			Assert.Equal(Package.SimMan3Scenario_260, Assert.Single(licenses.allPackages()).packageId);
			Assert.Contains("Licenses::addKey from User: broken key", log);
			Assert.Contains("Licenses::activate from Installer: not activated", log);
			// A merge deletes both values, so no second merge is needed.
			Assert.Null(Simman.GetValue("NEW_PACKAGES"));
			Assert.Null(Simman.GetValue("REMOVE_PACKAGES"));
			Assert.False(licenses.needNewPackagesMerge());
		}

		[Fact]
		public void OnlyActivatedValidKeysOfThisMachineAreAcquirable()
		{
			// Zero days means the key expires today and still counts.
			licenses.addKey(storedKey(Package.SimMan3Scenario_260, PayloadMacro.Adult, 0, 0, true));
			licenses.addKey(storedKey(Package.SimMan3Standard, PayloadMacro.Adult, 10, 0, true));
			licenses.addKey(storedKey(Package.SimMan3Scenario_257, PayloadMacro.Adult, -1, 0, true));
			LicenseInfo deleted = storedKey(Package.SimMan3Scenario_255, PayloadMacro.Adult, 10, 0, true);
			deleted.deleted = true;
			licenses.addKey(deleted);
			licenses.addKey(storedKey(Package.SimMan3Scenario_256, PayloadMacro.Adult, 10, licenses.getLegacyMachineId(), true));
			licenses.addKey(storedKey(Package.SimMan3Scenario_290, PayloadMacro.Child, 10, 0, false));

			// Excluded here: 257 expired, 255 deleted, 256 bound to the legacy id and 290 not
			// activated. The two remaining package ids are joined by ';' in insertion order.
			Assert.Equal("260;1", licenses.getFormattedLicenseString());
			Registry.LocalMachine.CreateSubKey(subkey).SetValue("UpgradeCode", "P");
			// With UpgradeCode set to "P", the list also holds 266, 267 and 268.
			Assert.Equal(new[] { Package.SimMan3Scenario_260, Package.SimMan3Standard, Package.SimMan3Scenario_266,
				Package.SimMan3Scenario_267, Package.SimMan3Scenario_268 }, licenses.acquirablePackages());

			Assert.True(licenses.isActivated(Package.SimMan3Scenario_260));
			Assert.False(licenses.isActivated(Package.SimMan3Scenario_257));
			Assert.False(licenses.isActivated(Package.SimMan3Scenario_290));
			Assert.True(licenses.isActivated(PayloadMacro.Adult, Package.SimMan3Scenario_260));
			// The Adult key doesn't count for the Child payload.
			Assert.False(licenses.isActivated(PayloadMacro.Child, Package.SimMan3Scenario_260));
			Assert.True(licenses.isPackagePartOfPayload(PayloadMacro.Child, Package.SimMan3Scenario_290));
			Assert.False(licenses.isPackagePartOfPayload(PayloadMacro.Adult, Package.SimMan3Scenario_290));
			Assert.True(licenses.isPackageHidden(Package.SimMan3Scenario_267));
			Assert.False(licenses.isPackageHidden(Package.SimMan3Scenario_260));
		}

		[Fact]
		public void MachineIdFollowsTheSettings()
		{
			// Machine id is 0 with default settings, and an unknown alternative device doesn't
			// change it.
			Assert.Equal(0, licenses.getMachineId());
			Assert.Equal(SimboxManager.GetDeviceId(), licenses.getLegacyMachineId());

			licenses.UseAlternativeSimboxDevice = "unknown device";
			Assert.Equal(0, licenses.getMachineId());

			licenses.UseLegacyHardwareIdWhenActivating = true;
			Assert.Equal(licenses.getLegacyMachineId(), licenses.getMachineId());
		}

		[Fact]
		public void InstalledVersionsComeFromTheRegistryOrAFolder()
		{
			Registry.LocalMachine.CreateSubKey(subkey + @"\App").SetValue("Version", "10.1.0");
			LicensedInstallationInformation app = new LicensedInstallationInformation("saps", PayloadMacro.Adult, new Version(10, 2), subkey + @"\App", "Version", "", "", "", false);
			// The version is read from the registry value named in the installation entry.
			Assert.Equal(new Version(10, 1, 0), licenses.GetLicensedAppVersion(app));
			Assert.True(licenses.IsLicensedAppInstalled(app));
			Assert.False(licenses.IsLicensedAppInstalled(new LicensedInstallationInformation("saps", PayloadMacro.Adult, null, subkey + @"\App", "Missing", "", "", "", false)));

			String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			File.Copy(typeof(LicensesTests).Assembly.Location, Path.Combine(folder, "App.dll"));
			// A location starting with "@" names a folder, and the version comes from the named
			// file there. A missing file gives null.
			Assert.Equal(new Version(1, 0, 0), licenses.GetLicensedAppVersion(new LicensedInstallationInformation("LLEAP", PayloadMacro.None, null, "@" + folder, "App.dll", "", "", "", false)));
			Assert.Null(licenses.GetLicensedAppVersion(new LicensedInstallationInformation("LLEAP", PayloadMacro.None, null, "@" + folder, "Missing.dll", "", "", "", false)));
			Directory.Delete(folder, true);

			licenses.LicensedInstallationInformationList.Add(app);
			// Returns false while the app isn't marked installed.
			Assert.False(licenses.isProductUsingLegacyHardwareId("saps", PayloadMacro.None));
			app.IsInstalled = true;
			Assert.True(licenses.isProductUsingLegacyHardwareId("LLEAP", PayloadMacro.Adult));
			Assert.False(licenses.isProductUsingLegacyHardwareId("LLEAP", PayloadMacro.None));
			Assert.Same(app, licenses.getLicensedInstallationInformation("saps"));
			Assert.Null(licenses.getLicensedInstallationInformation("LLEAP"));
		}

		[Fact]
		public void DisposeFreesTheHandleOnce()
		{
			Licenses second = (Licenses)Activator.CreateInstance(typeof(Licenses), true);
			second.Dispose();
			second.Dispose();
			// Disposing twice doesn't throw, and afterwards the key list can't be reached.
			Assert.Throws<NullReferenceException>(() => second.deleteAllKeys());
		}
	}
}
