using AlneRio.TestRunner.Framework;

namespace AlneRio.Framework
{
	/// <summary>
	/// A test framework's runner: runs the test that testPath names in the assembly at
	/// assemblyPath, reporting to the listeners.
	/// </summary>
	public interface ITestRunner
	{
		TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath);

		void Abort();
	}
}
