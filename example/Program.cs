/*
 * Runs two sample tests through an AppDomainTestRunner that is given MethodRunner by its type
 * name, with this program's own assembly as the test assembly. Main hands each test path to the
 * runner. MethodRunner splits the path at its last dot into a type and a method, invokes that
 * method on a new instance, and reports a summary. ConsoleListener acts as both the test listener
 * and the trace listener and prints what it receives. A test passes unless its method throws, so
 * Fails is reported as failed.
 */
using System;
using System.Reflection;
using System.Threading;
using AlneRio.Framework;
using AlneRio.TestRunner;
using AlneRio.TestRunner.Framework;

namespace Example
{
	/// <summary>
	/// The tests this example runs.
	/// </summary>
	public class Samples
	{
		public void Adds()
		{
			if (2 + 2 != 4)
				throw new Exception("2 + 2 is not 4");
		}

		public void Fails()
		{
			throw new Exception("this test fails on purpose");
		}
	}

	/// <summary>
	/// A small test framework's runner: testPath names a public method, "Namespace.Type.Method",
	/// of the assembly at assemblyPath; it passes unless it throws.
	/// </summary>
	public class MethodRunner : ITestRunner
	{
		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			traceListener.WriteLine("running " + testPath + " in " + AppDomain.CurrentDomain.FriendlyName, Category.Info);

			// Example: for "Example.Samples.Adds" the last dot is at index 15, so the type name is
			// "Example.Samples" and the method name is "Adds"; a path with no dot gives -1, and
			// Substring(0, -1) throws.
			int dot = testPath.LastIndexOf('.');
			// Passing true makes GetType throw for a missing type instead of returning null.
			Type type = Assembly.LoadFrom(assemblyPath).GetType(testPath.Substring(0, dot), true);
			TestResultSummary summary = new TestResultSummary();
			summary.Name = testPath;
			summary.IsExecuted = true;
			try
			{
				// Invoke wraps an exception thrown by the test method in a
				// TargetInvocationException, which the catch turns into a failure; Activator needs
				// a public parameterless constructor.
				type.GetMethod(testPath.Substring(dot + 1)).Invoke(Activator.CreateInstance(type), null);
				summary.IsSuccess = true;
			}
			catch (TargetInvocationException ex)
			{
				summary.IsFailure = true;
				// Message is the test's own exception text; StackTrace takes that exception's full
				// ToString, which includes its type and stack.
				summary.Message = ex.InnerException.Message;
				summary.StackTrace = ex.InnerException.ToString();
			}
			testListener.TestFinished(summary);

			TestRunResult result = new TestRunResult();
			result.Name = testPath;
			result.IsExecuted = true;
			result.IsSuccess = summary.IsSuccess;
			result.IsFailure = summary.IsFailure;
			return result;
		}

		public void Abort()
		{
		}
	}

	/// <summary>
	/// Prints what the runner reports.
	/// </summary>
	public class ConsoleListener : ITestListener, ITraceListener
	{
		public void TestFinished(TestResultSummary summary)
		{
			Console.WriteLine("  test finished: " + summary.Name + (summary.IsSuccess ? " passed" : " failed: " + summary.Message));
		}

		public void Write(string text) { Console.Write("  trace: " + text); }
		public void WriteLine(string text) { Console.WriteLine("  trace: " + text); }
		public void Write(string text, string category) { Console.Write("  trace [" + category + "]: " + text); }
		public void WriteLine(string text, string category) { Console.WriteLine("  trace [" + category + "]: " + text); }
		public void WriteLine(string text, Category category) { Console.WriteLine("  trace [" + category + "]: " + text); }
	}

	public class Program
	{
		public static void Main()
		{
			// CodeBase is a file URI for the assembly's original location rather than a shadow
			// copy; LocalPath turns it into a plain path.
			string assemblyFile = new Uri(typeof(Program).Assembly.CodeBase).LocalPath;
			ConsoleListener listener = new ConsoleListener();

			// The runner gets MethodRunner by assembly-qualified name, this program's directory
			// and the MTA apartment, and the using block disposes it after both tests.
			using (AppDomainTestRunner runner = new AppDomainTestRunner(assemblyFile, typeof(MethodRunner).AssemblyQualifiedName,
				AppDomain.CurrentDomain.BaseDirectory, null, ApartmentState.MTA, null))
			{
				foreach (string testPath in new string[] { "Example.Samples.Adds", "Example.Samples.Fails" })
				{
					Console.WriteLine(testPath + ":");
					// The same ConsoleListener serves as both the test listener and the trace
					// listener.
					TestRunResult result = runner.Run(listener, listener, assemblyFile, testPath);
					Console.WriteLine("  result: executed=" + result.IsExecuted + " success=" + result.IsSuccess + " failure=" + result.IsFailure);
				}
			}
		}
	}
}
