namespace AlneRio.Runtime {
	using System;
	using System.Threading;
	using AlneRio.Framework;
	using AlneRio.TestRunner;

	/// <summary>
	/// Created inside the test's domain, where it builds the caller's runner on a thread of the
	/// apartment asked for.
	/// </summary>
	public class ProxyTestRunnerFactory : MarshalByRefObject {
		public ProxyTestRunner Create(string assemblyFile, string typeName, ApartmentState apartmentState) {
			ITestRunner testRunner = (ITestRunner)Activator.CreateInstance(Type.GetType(typeName, true), true);
			return new ProxyTestRunner(new ThreadTestRunner(testRunner, assemblyFile, apartmentState));
		}
	}
}
