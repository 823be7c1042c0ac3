using System;
using System.Collections.Generic;
using System.IO;
using NetLicenses;
using Xunit;

namespace NetLicenses.Tests
{
	// init runs once a process, so every test shares this instance and a registry of its own
	public class LicensesTests
	{
		private static readonly List<String> log = new List<String>();
		private static readonly Licenses licenses = initOnce();

		private static Licenses initOnce()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
			Licenses.init("test-device", 1.0, message => log.Add(message));
			return Licenses.get();
		}

		[Fact]
		public void InitRunsOnceAndLogsThroughTheCallback()
		{
			Assert.Same(licenses, Licenses.get());
			Assert.Throws<Exception>(() => Licenses.init("other-device", 1.0, null));

			log.Clear();
			licenses.addKey("not-a-key", "Test");
			Assert.Equal(new[] { "Licenses::addKey from Test: broken key" }, log);
		}
	}
}
