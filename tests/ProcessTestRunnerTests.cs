/*
 * Tests the runner that a processTestRunner configuration section creates. It runs the named
 * runner type in a separate helper process and reports the test as a summary in the debug output.
 * It leaves no files behind and does not hang when the helper writes heavily to standard error. An
 * unknown runner type is rejected when the section is read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using AlneRio.Framework;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class ProcessTestRunnerTests
	{
		[Fact]
		public void RunsTheRunnerInAHelperProcessAndReportsThroughTheDebugOutput()
		{
			string directory = Path.GetDirectoryName(SampleRunner.AssemblyFile);
			string[] filesBefore = Directory.GetFiles(directory);
			ITestRunner runner = (ITestRunner)createFromSection(typeof(SampleRunner).AssemblyQualifiedName);

			StringWriter debugOutput = new StringWriter();
			TextWriterTraceListener capture = new TextWriterTraceListener(debugOutput);
			Trace.Listeners.Add(capture);
			// Mono's DefaultTraceListener then writes the helper's debug output to its console. The
			// helper inherits it from here: a StringDictionary would lower-case the name.
			Environment.SetEnvironmentVariable("MONO_TRACE_LISTENER", "Console.Out");
			try
			{
				runner.Run(null, null, SampleRunner.AssemblyFile, "Some.Test");
			}
			finally
			{
				Environment.SetEnvironmentVariable("MONO_TRACE_LISTENER", null);
				Trace.Listeners.Remove(capture);
			}

			// The summary arrives as a TestResultSummary XML element following the listener's
			// prefix in the captured trace output.
			Match test = Regex.Match(debugOutput.ToString(), DebugStringTestListener.TEST_PREFIX + "(<TestResultSummary [^>]*/>)");
			Assert.True(test.Success, debugOutput.ToString());
			XmlDocument summary = new XmlDocument();
			summary.LoadXml(test.Groups[1].Value);
			Assert.Equal("Some.Test", summary.DocumentElement.GetAttribute("Name"));
			// The third part of SampleRunner's message is the process id, which must differ from
			// this process's id.
			string processId = summary.DocumentElement.GetAttribute("Message").Split('|')[2];
			Assert.NotEqual(Process.GetCurrentProcess().Id.ToString(), processId);
			// Comparing the folder's listing before and after the run checks that the helper's
			// copied files were removed.
			Assert.Equal(filesBefore, Directory.GetFiles(directory));
		}

		[Fact]
		public async Task AHelperThatFillsStandardErrorStillFinishes()
		{
			ITestRunner runner = (ITestRunner)createFromSection(typeof(NoisyRunner).AssemblyQualifiedName);

			Task run = Task.Run(() => runner.Run(null, null, SampleRunner.AssemblyFile, "Some.Test"));
			// The run must finish within 60 seconds; 256 KB written to standard error would fill
			// an unread pipe and block the helper.
			Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(60))));
		}

		[Fact]
		public void TheHandlerRefusesATypeThatDoesNotExist()
		{
			Assert.Throws<TypeLoadException>(() => createFromSection("AlneRio.NoSuchRunner, AlneRio"));
		}

		static object createFromSection(string frameworkType)
		{
			XmlDocument section = new XmlDocument();
			section.LoadXml("<processTestRunner frameworkType='" + frameworkType + "' />");
			return new ProcessTestRunnerHandler().Create(null, null, section.DocumentElement);
		}
	}
}
