/*
 * Checks that ThreadTestRunner runs a wrapped runner on a separate thread in the requested
 * apartment and passes its trace and test callbacks back to the calling thread. It also checks
 * that an exception from the wrapped runner becomes a failed result and a failed summary.
 */
using System;
using System.Linq;
using System.Threading;
using AlneRio.Framework;
using AlneRio.TestRunner;
using AlneRio.TestRunner.Framework;
using Xunit;

namespace AlneRio.Tests
{
	public class ThreadTestRunnerTests
	{
		/// <summary>
		/// TracingRunner makes one trace call of each overload before handing off to the inherited
		/// Run, so the test can check that all four reach the listener in order, with their
		/// categories.
		/// </summary>
		class TracingRunner : SampleRunner, ITestRunner
		{
			TestRunResult ITestRunner.Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
			{
				traceListener.Write("a");
				traceListener.WriteLine("b");
				traceListener.Write("c", "cat");
				traceListener.WriteLine("d", "cat");
				return Run(testListener, traceListener, assemblyPath, testPath);
			}
		}

		[Fact]
		public void RunsOnAThreadOfTheApartmentAndCallsBackOnTheCallersThread()
		{
			RecordingListener listener = new RecordingListener();
			ITestRunner runner = new ThreadTestRunner(new TracingRunner(), "worker", ApartmentState.STA);

			TestRunResult result = runner.Run(listener, listener, "tests.dll", "Some.Test");

			Assert.True(result.IsSuccess);
			// The summary message is read as '|'-separated fields. Field 1 holds the apartment and
			// field 3 the worker thread id, which must differ from the caller's.
			string[] where = listener.Summaries.Single().Message.Split('|');
			Assert.Equal("STA", where[1]);
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId.ToString(), where[3]);
			Assert.Equal(new[] { "Write a", "WriteLine b", "Write c [cat]", "WriteLine d [cat]", "WriteLine running Some.Test <Output>" }, listener.Lines);
			Assert.All(listener.ThreadIds, id => Assert.Equal(Thread.CurrentThread.ManagedThreadId, id));
		}

		[Fact]
		public void ARunnerThatThrowsGivesAFailedSummaryAndResult()
		{
			RecordingListener listener = new RecordingListener();
			ITestRunner runner = new ThreadTestRunner(new ThrowingRunner(), "worker", ApartmentState.MTA);

			TestRunResult result = runner.Run(listener, listener, "tests.dll", "Some.Test");

			Assert.True(result.IsFailure);
			Assert.False(result.IsSuccess);
			TestResultSummary summary = listener.Summaries.Single();
			Assert.Equal("Some.Test", summary.Name);
			Assert.True(summary.IsFailure);
			Assert.Equal("broken runner", summary.Message);
		}
	}
}
