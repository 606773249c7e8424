/*
 * Checks four things about AppDomainTestRunner: it runs SampleRunner in a domain of its own,
 * applies the apartment named in the given configuration file, passes trace lines through, and
 * keeps a temporary config beside the given one only while it is alive.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlneRio.TestRunner;
using AlneRio.TestRunner.Framework;
using Xunit;

namespace AlneRio.Tests
{
	public class AppDomainTestRunnerTests
	{
		[Fact]
		public void RunsTheRunnerInItsOwnDomainUnderTheConfiguredApartment()
		{
			string assemblyFile = SampleRunner.AssemblyFile;
			string directory = Path.Combine(Path.GetTempPath(), "alnerio-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			string configFile = Path.Combine(directory, "tests.config");
			// The file names STA while the constructor is passed MTA, so an STA report shows that
			// the file's setting took precedence.
			File.WriteAllText(configFile, "<configuration><appSettings><add key='ApartmentState' value='STA'/></appSettings></configuration>");
			string tempConfigFile = Path.ChangeExtension(configFile, ".temp.config");
			RecordingListener listener = new RecordingListener();
			try
			{
				TestRunResult result;
				using (AppDomainTestRunner runner = new AppDomainTestRunner(assemblyFile, typeof(SampleRunner).AssemblyQualifiedName,
					Path.GetDirectoryName(assemblyFile), configFile, ApartmentState.MTA, null))
				{
					Assert.True(File.Exists(tempConfigFile));
					result = runner.Run(listener, listener, assemblyFile, "Some.Test");
				}

				Assert.Equal("Some.Test", result.Name);
				Assert.True(result.IsSuccess);
				// SampleRunner's message has the form domain|apartment|process|thread, and the
				// domain is expected to be named "domain-" followed by the assembly's file name.
				string[] where = listener.Summaries.Single().Message.Split('|');
				Assert.Equal("domain-" + Path.GetFileName(assemblyFile), where[0]);
				Assert.Equal("STA", where[1]);
				Assert.Equal(new[] { "WriteLine running Some.Test <Output>" }, listener.Lines);
				Assert.False(File.Exists(tempConfigFile));
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}
	}
}
