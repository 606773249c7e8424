/*
 * Runs a wrapped ITestRunner on a new, named thread with the chosen apartment state while the
 * calling thread waits. Listener calls made on the worker are not passed straight through. They
 * are wrapped as messages and queued in a shared Runner, and the calling thread drains that queue
 * after every 100 ms join attempt. Listeners are therefore invoked only on the calling thread, in
 * the order the calls were queued. When the worker ends, Run returns its result, or turns a caught
 * exception into a failed summary and result.
 */
using System;
using System.Collections;
using System.Threading;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// TestRunner wrapper which runs the test in a background thread.
	/// </summary>
	public class ThreadTestRunner : MarshalByRefObject, ITestRunner
	{
		private ITestRunner _testRunner;
		private string _name;
		private ApartmentState _apartmentState;
		/// <summary>
		/// Holds the thread from the latest Run so Abort can reach it; it stays null until Run is
		/// first called.
		/// </summary>
		private Thread _thread;

		public ThreadTestRunner(ITestRunner testRunner, string name, ApartmentState apartmentState)
		{
			_testRunner = testRunner;
			_name = name;
			_apartmentState = apartmentState;
		}

		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			Runner runner = new Runner(_testRunner, testListener, traceListener, assemblyPath, testPath);

			_thread = new Thread(new ThreadStart(runner.Run));
			_thread.SetApartmentState(_apartmentState);
			_thread.Name = _name;
			_thread.Start();

			// While not joined
			while (true)
			{
				// Wait 100ms for the thread to finish
				bool joined = _thread.Join(100);

				// Pump queued messages to listeners
				runner.Pump();

				// Done?
				if (joined)
					break;
			}

			// The worker sets at most one of these two values, and Join has already returned true,
			// so reading them here sees the worker's final writes.
			if (runner.TestResult != null)
			{
				return runner.TestResult;
			}
			else if (runner.Exception != null)
			{
				// Create a summary from the exception details
				TestResultSummary summary = new TestResultSummary();
				summary.IsFailure = true;
				summary.IsExecuted = true;
				summary.IsSuccess = false;
				summary.Message = runner.Exception.Message;
				summary.StackTrace = runner.Exception.ToString();
				summary.Name = testPath;

				// Notify the listener
				testListener.TestFinished(summary);

				TestRunResult testRunResult = new TestRunResult();
				testRunResult.IsFailure = true;
				testRunResult.IsExecuted = true;
				testRunResult.IsSuccess = false;
				return testRunResult;
			}

			// Aborted?
			return null;
		}

		public void Abort()
		{
			if (_thread != null)
			{
				_thread.Abort();
			}
		}

		/// <summary>
		/// Carries the state shared by both threads: the worker fills the queue and the result or
		/// exception, and the calling thread reads them.
		/// </summary>
		private class Runner
		{
			public Runner(ITestRunner testRunner, ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
			{
				_testRunner = testRunner;
				_testListener = new ThreadTestListener(testListener, this);
				_traceListener = new ThreadTraceListener(traceListener, this);

				_assemblyPath = assemblyPath;
				_testPath = testPath;
			}

			private ITestRunner _testRunner;
			private ITestListener _testListener;
			private ITraceListener _traceListener;

			private string _assemblyPath;
			private string _testPath;

			private Exception _exception;
			private TestRunResult _testResult;

			/// <summary>
			/// A non-generic Queue guarded by locking on itself; EnqueueMessage runs on the worker
			/// and Pump on the calling thread.
			/// </summary>
			private Queue _messageQueue = new Queue();

			public void EnqueueMessage(IMessage message)
			{
				lock (_messageQueue)
				{
					_messageQueue.Enqueue(message);
				}
			}

			public void Pump()
			{
				while (true)
				{
					IMessage message;

					// Pump returns only once the queue is empty, so messages added while it is
					// running are also delivered in this pass.
					lock (_messageQueue)
					{
						if (_messageQueue.Count == 0)
							return;

						message = (IMessage)_messageQueue.Dequeue();
					}

					// Invoke runs outside the lock, so a slow listener does not block the worker
					// from queuing more messages.
					message.Invoke();
				}
			}

			public void Run()
			{
				try
				{
					// Every exception is stored rather than rethrown, because nothing on the
					// calling thread could catch an exception thrown on the worker.
					_testResult = _testRunner.Run(_testListener, _traceListener, _assemblyPath, _testPath);
				}
				catch (Exception ex)
				{
					_exception = ex;
				}
			}

			public TestRunResult TestResult
			{
				get { return _testResult; }
			}

			public Exception Exception
			{
				get { return _exception; }
			}
		}

		/// <summary>
		/// Handed to the wrapped runner in place of the real listener; each TestFinished becomes a
		/// queued message.
		/// </summary>
		private class ThreadTestListener : ITestListener
		{
			public ThreadTestListener(ITestListener testListener, Runner runner)
			{
				this.testListener = testListener;
				this.runner = runner;
			}

			private ITestListener testListener;
			private Runner runner;

			public void TestFinished(TestResultSummary summary)
			{
				IMessage message = new TestFinishedMessage(testListener, summary);

				runner.EnqueueMessage(message);
			}
		}

		private class ThreadTraceListener : ITraceListener
		{
			public ThreadTraceListener(ITraceListener traceListener, Runner runner)
			{
				this.traceListener = traceListener;
				this.runner = runner;
			}

			private ITraceListener traceListener;
			private Runner runner;

			public void Write(string text)
			{
				// The delegate captures text and the real listener, and it is replayed later on
				// the calling thread.
				runner.EnqueueMessage(new CallMessage(delegate { traceListener.Write(text); }));
			}

			public void WriteLine(string text)
			{
				runner.EnqueueMessage(new CallMessage(delegate { traceListener.WriteLine(text); }));
			}

			public void Write(string text, string category)
			{
				runner.EnqueueMessage(new CallMessage(delegate { traceListener.Write(text, category); }));
			}

			public void WriteLine(string text, string category)
			{
				runner.EnqueueMessage(new CallMessage(delegate { traceListener.WriteLine(text, category); }));
			}

			public void WriteLine(string text, Category category)
			{
				IMessage message = new WriteLineCategoryMessage(traceListener, text, category);

				runner.EnqueueMessage(message);
			}
		}

		private interface IMessage
		{
			void Invoke();
		}

		/// <summary>
		/// A queued call on a trace listener, replayed as written.
		/// </summary>
		private class CallMessage : IMessage
		{
			public CallMessage(ThreadStart call)
			{
				this.call = call;
			}

			private ThreadStart call;

			public void Invoke()
			{
				call();
			}
		}

		private class TestFinishedMessage : IMessage
		{
			public TestFinishedMessage(ITestListener testListener, TestResultSummary summary)
			{
				this.testListener = testListener;
				this.summary = summary;
			}

			private ITestListener testListener;
			private TestResultSummary summary;

			public void Invoke()
			{
				testListener.TestFinished(summary);
			}
		}

		private class WriteLineCategoryMessage : IMessage
		{
			public WriteLineCategoryMessage(ITraceListener traceListener, string text, Category category)
			{
				this.traceListener = traceListener;
				this.text = text;
				this.category = category;
			}

			private ITraceListener traceListener;
			private string text;
			private Category category;

			public void Invoke()
			{
				traceListener.WriteLine(text, category);
			}
		}
	}
}
