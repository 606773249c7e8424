/*
 * Tests target-framework parsing and lookup, and how the configuration service resolves paths and
 * caches its configuration.
 */
using System.IO;
using AlneRio.Configuration;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class ConfigurationTests
	{
		[Fact]
		public void TargetFrameworkInfoParsesAVersionRangeAndWritesItBack()
		{
			TargetFrameworkInfo info = new TargetFrameworkInfo("System, Version=2.0.0.0-3.5, PublicKeyToken=b77a5c561934e089");
			Assert.Equal("System", info.AssemblyName.Name);
			Assert.Equal("2.0.0.0", info.AssemblyName.Version.ToString());
			Assert.Equal("3.5", info.MaxVersion.ToString());
			Assert.Equal("System, Version=2.0.0.0-3.5", info.ToString());
			Assert.Equal("System", new TargetFrameworkInfo("System").ToString());
		}

		[Fact]
		public void FindTargetFrameworkNameReadsTheAssemblysFramework()
		{
			Assert.Equal(".NETFramework,Version=v4.8", TargetFrameworkUtilities.FindTargetFrameworkName(typeof(ConfigurationTests).Assembly.Location));
		}

		[Fact]
		public void TheServiceResolvesPathsAgainstItsConfigFileAndCachesItsConfiguration()
		{
			string baseDirectory = Path.Combine(Path.GetTempPath(), "base");
			// Relative paths resolve against the config file's folder, base/conf. Rooted paths
			// come back unchanged and an empty path stays empty; with no config file, paths
			// resolve against the base directory.
			AlneRioConfigurationService service = new AlneRioConfigurationService(baseDirectory, Path.Combine("conf", "runner.config"));
			Assert.Equal(Path.Combine(baseDirectory, "conf", "runner.config"), service.ConfigFile);
			Assert.Equal(Path.Combine(baseDirectory, "conf", "lib.dll"), service.GetFullPath("lib.dll"));
			string rooted = Path.Combine(Path.GetTempPath(), "lib.dll");
			Assert.Equal(rooted, service.GetFullPath(rooted));
			Assert.Equal("", service.GetFullPath(""));
			AlneRioConfigurationService withoutConfigFile = new AlneRioConfigurationService(baseDirectory, null);
			Assert.Null(withoutConfigFile.ConfigFile);
			Assert.Equal(Path.Combine(baseDirectory, "lib.dll"), withoutConfigFile.GetFullPath("lib.dll"));
			// GetConfig is expected to return the same instance on each call, even when the
			// registry is null.
			Assert.Same(service.GetConfig(null), service.GetConfig(null));
		}
	}
}
