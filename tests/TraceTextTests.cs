/*
 * Checks the two text bridges into an ITraceListener: a reader whose lines are forwarded under a
 * fixed category, and a TextWriter that buffers partial writes into whole lines.
 */
using System;
using System.IO;
using System.Text;
using AlneRio.Framework;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class TraceTextTests
	{
		[Fact]
		public void MonitorTextReaderDeliversEachLineWithItsCategory()
		{
			RecordingListener listener = new RecordingListener();
			StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("first\nsecond\n")));

			new MonitorTextReader(reader, Category.Info, listener).WaitForExit(TimeSpan.FromSeconds(10));

			Assert.Equal(new[] { "WriteLine first <Info>", "WriteLine second <Info>" }, listener.Lines);
		}

		[Fact]
		public void TraceListenerTextWriterDeliversLinesAndFlushesTheRest()
		{
			RecordingListener listener = new RecordingListener();
			TextWriter writer = new TraceListenerTextWriter(listener, Category.Output);

			writer.Write("one ");
			writer.WriteLine("line");
			writer.Write('x');
			// The trailing 'x' has no newline, so this first Flush delivers it; the second Flush
			// must add nothing.
			writer.Flush();
			writer.Flush();

			Assert.Equal(new[] { "WriteLine one line <Output>", "WriteLine x <Output>" }, listener.Lines);
		}
	}
}
