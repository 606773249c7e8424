using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.Tests
{
	/// <summary>
	/// Reports where it ran: "domain|apartment|process id|thread id" as the summary's message.
	/// </summary>
	public class SampleRunner : ITestRunner
	{
		/// <summary>
		/// The test assembly where it was built, not the runner's shadow copy.
		/// </summary>
		public static readonly string AssemblyFile = new Uri(typeof(SampleRunner).Assembly.CodeBase).LocalPath;

		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			traceListener.WriteLine("running " + testPath, Category.Output);
			TestResultSummary summary = new TestResultSummary();
			summary.Name = testPath;
			summary.IsSuccess = true;
			summary.Message = AppDomain.CurrentDomain.FriendlyName + "|" + Thread.CurrentThread.GetApartmentState() + "|"
				+ Process.GetCurrentProcess().Id + "|" + Thread.CurrentThread.ManagedThreadId;
			testListener.TestFinished(summary);
			TestRunResult result = new TestRunResult();
			result.Name = testPath;
			result.IsSuccess = true;
			return result;
		}

		public void Abort()
		{
		}
	}

	/// <summary>
	/// Writes more to standard error than a pipe holds, then runs as SampleRunner does.
	/// </summary>
	public class NoisyRunner : ITestRunner
	{
		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			Console.Error.Write(new string('e', 256 * 1024));
			return new SampleRunner().Run(testListener, traceListener, assemblyPath, testPath);
		}

		public void Abort()
		{
		}
	}

	public class ThrowingRunner : ITestRunner
	{
		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			throw new InvalidOperationException("broken runner");
		}

		public void Abort()
		{
		}
	}

	/// <summary>
	/// Records each call as text, with the thread it came on.
	/// </summary>
	public class RecordingListener : ITestListener, ITraceListener
	{
		public List<TestResultSummary> Summaries = new List<TestResultSummary>();
		public List<string> Lines = new List<string>();
		public List<int> ThreadIds = new List<int>();

		void record(string line)
		{
			Lines.Add(line);
			ThreadIds.Add(Thread.CurrentThread.ManagedThreadId);
		}

		public void TestFinished(TestResultSummary summary)
		{
			Summaries.Add(summary);
			ThreadIds.Add(Thread.CurrentThread.ManagedThreadId);
		}

		public void Write(string text) { record("Write " + text); }
		public void WriteLine(string text) { record("WriteLine " + text); }
		public void Write(string text, string category) { record("Write " + text + " [" + category + "]"); }
		public void WriteLine(string text, string category) { record("WriteLine " + text + " [" + category + "]"); }
		public void WriteLine(string text, Category category) { record("WriteLine " + text + " <" + category + ">"); }
	}
}
