namespace AlneRio.TestRunner {
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Threading;
	using System.Xml;
	using AlneRio.Framework;
	using AlneRio.Runtime;
	using AlneRio.TestRunner.Framework;
	
	public class AppDomainTestRunner : ITestRunner, IDisposable {
		const string SHADOW_COPY_DIRECTORY = "AlneRioShadowCopy";
		const string OLD_SHADOW_COPY_DIRECTORY = "ShaddowCopyPath";
		AppDomain domain;
		ProxyTestRunner proxyTestRunner;
		string assemblyFile;
		string typeName;
		string tempConfigFile;
		string shadowCopyPath;
		string cachePath;
		string oldShadowCopyPath;
		ApartmentState apartmentState;

		public AppDomainTestRunner(string assemblyFile, string typeName, string applicationBase, string configFile, ApartmentState apartmentState, string targetFrameworkName) {
			this.assemblyFile = assemblyFile;
			this.typeName = typeName;

			ConfigDocument doc = new ConfigDocument();

			if (configFile != null) {
				doc.Load(configFile);
			}

			DependentAssemblyUtilities.MergeDependentAssembly(doc, this.GetType().Assembly);
			DependentAssemblyUtilities.MergeDependentAssembly(doc,
				typeof(AlneRio.Framework.ITestRunner).Assembly);

			// A temporary config file is written only when the merged document has content; it
			// sits beside the original as "*.temp.config", or in a temp file when there was no
			// original.
			if (!doc.IsEmpty()) {
				configFile = configFile != null ?
					Path.ChangeExtension(configFile, ".temp.config") : Path.GetTempFileName(); 

				doc.Save(configFile);
				tempConfigFile = configFile;
			}

			AppDomainSetup info = new AppDomainSetup();
			info.ApplicationBase = applicationBase;
			info.LoaderOptimization = LoaderOptimization.SingleDomain;
			if (configFile != null)
				info.ConfigurationFile = configFile;
			
			TargetFrameworkUtilities.SetTargetFrameworkName(info, targetFrameworkName);
			
			// Shadow copy to %TEMP%, not to ./Bin or ./Bin/Something.temp
			string fileName = Path.GetFileName(assemblyFile);
			string domainName = "domain-" + fileName;
			// CachePath is first set to the shared AlneRioShadowCopy folder, then replaced by a
			// per-run subfolder named by Ticks, so separate runs keep separate caches while
			// Dispose can clear them all through the shared parent.
			shadowCopyPath = info.CachePath = Path.Combine(Path.GetTempPath(), SHADOW_COPY_DIRECTORY);
			cachePath = Path.Combine(shadowCopyPath, DateTime.Now.Ticks.ToString());
			Directory.CreateDirectory(cachePath);
			info.CachePath = cachePath; // Set the shadow copy cache folder.
			info.ApplicationName = domainName; // Need to make all assemblies available to the domain.

			// Config appSettings override the ApartmentState passed in; only the exact values
			// "MTA" and "STA" are recognised.
			this.apartmentState = findApartmentState(doc.XmlDocument, apartmentState);

			info.ShadowCopyFiles = findShadowCopyFilesValue(doc.XmlDocument);
			// This folder under the application base is removed on Dispose even though this runner
			// never sets it as its cache.
			oldShadowCopyPath = Path.Combine(applicationBase, OLD_SHADOW_COPY_DIRECTORY);

			domain = AppDomain.CreateDomain(domainName, null, info);
		}
		
		static string findShadowCopyFilesValue(XmlDocument doc) {
			// <appSettings><add key="ShadowCopyFiles" value="true"/>
			if (doc == null) {
				return null;
			}

			XmlAttribute attr = (XmlAttribute)doc.
				SelectSingleNode("/configuration/appSettings/add[@key='ShadowCopyFiles']/@value");
			if (attr == null) {
				return null;
			}

			return attr.Value;
		}

		static ApartmentState findApartmentState(XmlDocument doc, ApartmentState defaultApartmentState) {
			// <appSettings><add key="ApartmentState" value="STA"/></appSettings>
			XmlAttribute attr = (XmlAttribute)doc.
				SelectSingleNode("/configuration/appSettings/add[@key='ApartmentState']/@value");

			if (attr == null) {
				// <appSettings><NUnit><TestRunner><add key="ApartmentState" value="STA"/>
				attr = (XmlAttribute)doc.
					SelectSingleNode("/configuration/NUnit/TestRunner/add[@key='ApartmentState']/@value");
			}
			
			if (attr == null) {
				return defaultApartmentState;
			}
			
			switch (attr.Value) {
			case "MTA":
				return ApartmentState.MTA;
			case "STA":
				return ApartmentState.STA;
			}
			return defaultApartmentState;
		}
		
		/// <summary>
		/// Order matters: the proxy is disposed before the domain is unloaded, and files are
		/// deleted only after unload, when the domain no longer holds them.
		/// </summary>
		public void Dispose() {
			if (proxyTestRunner != null) {
				proxyTestRunner.Dispose();
				proxyTestRunner = null;
			}

			try {
				AppDomain.Unload(domain);
			} catch (Exception ex) {
				// throwing exceptions from here will just mask outer exceptions
				// Shouldn't write to console, since we're not going to folder
				// the writes into outstanding console overwrites
				System.Diagnostics.Trace.WriteLine(ex);
			}

			try {
				// Ensure no asynchronous cleanup fails with a FileNotFoundException.
				if (tempConfigFile != null && File.Exists(tempConfigFile))
					File.Delete(tempConfigFile);
			} catch (Exception ex) {
				System.Diagnostics.Trace.WriteLine(ex);
			}

			try {
				// Deletes the whole shared AlneRioShadowCopy folder, including caches of other
				// runs that still exist.
				if (Directory.Exists(shadowCopyPath)) {	
					deleteRecursive(shadowCopyPath);
				}
				if (Directory.Exists(oldShadowCopyPath)) {
					deleteRecursive(oldShadowCopyPath);
				}
			} catch (Exception ex) {
				System.Diagnostics.Trace.WriteLine(ex);
			}
		}
		/// <summary>
		/// Files that fail to delete are logged and skipped; a directory is removed only when
		/// nothing is left in it, so locked files keep their parents.
		/// </summary>
		static void deleteRecursive(string dir) {
			foreach (string subDir in Directory.GetDirectories(dir)) {
				deleteRecursive(subDir);
			}
			foreach (string file in Directory.GetFiles(dir)) {
				try {
					File.Delete(file);
				} catch (Exception ex) {
					Debug.WriteLine(ex);
				}
			}
			// if directory is empty, delete it too
			if (Directory.GetFileSystemEntries(dir).Length == 0) {
				try {
					Directory.Delete(dir);
				} catch (Exception ex) {
					Debug.WriteLine(ex);
				}
			}
		}

		public AppDomain AppDomain {
			get { return domain; }
		}
		
		#region ITestRunner Members

		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyFile, string testPath) {
			// The resolver and proxy are built once per domain on the first Run and reused after
			// that.
			if (proxyTestRunner == null) {
				RemoteAssemblyResolver resolver = (RemoteAssemblyResolver)
					domain.CreateInstanceFromAndUnwrap(
						typeof(RemoteAssemblyResolver).Assembly.CodeBase,
						typeof(RemoteAssemblyResolver).FullName);

				// Dependencies resolve from the test assembly's folder and from this runner's own
				// folder.
				string dir = Path.GetDirectoryName(this.assemblyFile);
				resolver.AddDirectory(dir);

				string dir2 = Path.GetDirectoryName(new Uri(this.GetType().Assembly.CodeBase).LocalPath);
				resolver.AddDirectory(dir2);

				ProxyTestRunnerFactory factory = (ProxyTestRunnerFactory)
					domain.CreateInstanceAndUnwrap(
						typeof(ProxyTestRunnerFactory).Assembly.FullName,
						typeof(ProxyTestRunnerFactory).FullName);

				proxyTestRunner = factory.Create(this.assemblyFile, typeName, apartmentState);				
			}
			// Listeners are wrapped in proxies so the remote domain can call back across the
			// domain boundary.
			return proxyTestRunner.Run(
				new ProxyTestListener(testListener),
				new ProxyTraceListener(traceListener), 
				assemblyFile, testPath);
		}

		/// <summary>
		/// Before the first Run there is no proxy, so this does nothing.
		/// </summary>
		public void Abort() {
			if (proxyTestRunner != null) {
				proxyTestRunner.Abort();
			}
		}

		#endregion	
	}
}
