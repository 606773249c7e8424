namespace AlneRio.TestRunner {
	using System;
	using System.Collections;
	using System.Reflection;

	/// <summary>
	/// Resolves its domain's assemblies from the folders added, in the order added, and lives as
	/// long as the domain.
	/// </summary>
	public class RemoteAssemblyResolver : MarshalByRefObject, IDisposable {
		ArrayList directories = new ArrayList();

		public RemoteAssemblyResolver() {
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(resolve);
		}

		public void AddDirectory(string directory) {
			directories.Add(directory);
		}

		Assembly resolve(object sender, ResolveEventArgs args) {
			string name = args.Name.Split(',')[0];
			foreach (string directory in directories) {
				try {
					return Assembly.LoadFrom(DependentAssemblyUtilities.getAssemblyFileByName(name, directory));
				} catch (ApplicationException) {
					// Not in this folder; the next one is tried.
				}
			}
			return null;
		}

		public void Dispose() {
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(resolve);
		}

		public override object InitializeLifetimeService() {
			return null;
		}
	}
}
