/*
 * Round-trips through the console: inside an XmlConsole scope, listeners write a test summary and
 * a trace line to Console.Error, then XmlConsoleSink parses the captured text back into listener
 * calls.
 */
using System;
using System.IO;
using System.Linq;
using AlneRio.Framework;
using AlneRio.TestRunner;
using AlneRio.TestRunner.Framework;
using Xunit;

namespace AlneRio.Tests
{
	public class XmlConsoleTests
	{
		[Fact]
		public void TheSinkHandsBackWhatTheListenersWroteToTheConsole()
		{
			StringWriter error = new StringWriter();
			TextWriter oldError = Console.Error;
			// XmlConsole takes Console.Error when it is first used.
			Console.SetError(error);
			try
			{
				using (XmlConsole.Init())
				{
					TestResultSummary summary = new TestResultSummary();
					summary.Name = "Some.Test";
					summary.IsFailure = true;
					summary.TimeSpan = TimeSpan.FromSeconds(2.5);
					((ITestListener)new XmlConsoleTestListener()).TestFinished(summary);
					((ITraceListener)new XmlConsoleTraceListener()).WriteLine("traced", Category.Output);
					Console.Error.WriteLine("plain text");
				}
			}
			finally
			{
				// Restoring the original writer before reading keeps later code from writing into
				// this StringWriter.
				Console.SetError(oldError);
			}

			RecordingListener listener = new RecordingListener();
			XmlConsoleSink sink = new XmlConsoleSink(new StringReader(error.ToString()), listener, listener);
			sink.Start();
			sink.WaitForExit(TimeSpan.FromSeconds(10));

			TestResultSummary received = listener.Summaries.Single();
			Assert.Equal("Some.Test", received.Name);
			Assert.True(received.IsFailure);
			Assert.Equal(TimeSpan.FromSeconds(2.5), received.TimeSpan);
			Assert.Contains("WriteLine traced [Output]", listener.Lines);
			// Text written straight to Console.Error, outside any listener, is expected back as
			// one WriteLine with the text wrapped in newlines.
			Assert.Contains("WriteLine " + Environment.NewLine + "plain text" + Environment.NewLine, listener.Lines);
		}
	}
}
