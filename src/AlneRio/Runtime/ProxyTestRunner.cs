namespace AlneRio.Runtime {
	using AlneRio.Framework;
	using AlneRio.TestRunner.Framework;
	using TortaTec.Remoting;

	/// <summary>
	/// Hands calls from the caller's domain to the runner in the test's domain.
	/// </summary>
	public class ProxyTestRunner : DisposableByRefObject, ITestRunner {
		ITestRunner testRunner;

		public ProxyTestRunner(ITestRunner testRunner) {
			this.testRunner = testRunner;
		}

		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyFile, string testPath) {
			return testRunner.Run(testListener, traceListener, assemblyFile, testPath);
		}

		public void Abort() {
			testRunner.Abort();
		}
	}
}
