using System;
using System.Reflection;
using System.Runtime.Versioning;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// Provides shim code to work around the shortcomings of .NET Framework's AppDomainSetup.TargetFrameworkName property in v4.5.1
	/// </summary>
	public class TargetFrameworkUtilities
	{
		/// <summary>
		/// Given an AppDomainSetup object and its target framework name, faciliates the appropriate workarounds necessary (between framework versions) to set that value.
		/// </summary>
		public static void SetTargetFrameworkName(AppDomainSetup setup, string targetFrameworkName)
		{
			if (targetFrameworkName == null)
			{
				// Nothing to assign
				return;
			}
			// A moniker such as ".NETFramework,Version=v4.5" gives Name ".NETFramework" and
			// Version "v4.5".
			TargetFrameworkMoniker monikerInfo = new TargetFrameworkMoniker(targetFrameworkName);
			switch (monikerInfo.Name)
			{
				case ".NETFramework":
				case ".NETCore":
					// Allow direct setting below
					break;
				// .NETStandard is never assigned. Any name not listed here falls through and is
				// assigned like .NETFramework.
				case ".NETStandard":
					return;
			}
			// The property is looked up by reflection because the running runtime may not have it.
			PropertyInfo targetFrameworkNameProperty = typeof(AppDomainSetup).GetProperty("TargetFrameworkName");
			if (targetFrameworkNameProperty == null)
			{
				// Running on a runtime that doesn't have TargetFrameworkName
				return;
			}
			targetFrameworkNameProperty.SetValue(setup, targetFrameworkName, null);
		}

		/// <summary>
		/// Inspects a compiled PE assembly for the TargetFrameworkName assembly metadata value
		/// </summary>
		public static string FindTargetFrameworkName(string assemblyPath)
		{
			PropertyInfo targetFrameworkNameProperty = typeof(AppDomainSetup).GetProperty("TargetFrameworkName");
			if (targetFrameworkNameProperty == null)
			{
				// Running on a runtime that doesn't have TargetFrameworkName
				return null;
			}

			AppDomainSetup domainSetup = new AppDomainSetup();
			domainSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;

			// The test assembly is loaded in a separate domain so that unloading the domain also
			// releases the assembly.
			AppDomain appDomain = AppDomain.CreateDomain("TargetFrameworkDomain", null, domainSetup);

			try
			{
				Type agentType = typeof(TargetFrameworkAgent);
				// The agent derives from MarshalByRefObject, so this call runs inside the new
				// domain.
				TargetFrameworkAgent agent = appDomain.CreateInstanceFromAndUnwrap(agentType.Assembly.CodeBase, agentType.FullName) as TargetFrameworkAgent;
				return agent.GetTargetFrameworkName(assemblyPath);
			}
			finally
			{
				// The domain is unloaded even when loading or reading the assembly throws.
				AppDomain.Unload(appDomain);
			}
		}

		private class TargetFrameworkAgent : MarshalByRefObject
		{
			public string GetTargetFrameworkName(string assemblyPath)
			{
				// Redirects System assemblies to the running framework's version
				AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

				Assembly asm = Assembly.LoadFrom(assemblyPath);
				// This returns null on a runtime whose core library lacks the attribute.
				Type attrType = typeof(object).Assembly.GetType("System.Runtime.Versioning.TargetFrameworkAttribute", throwOnError: false);

				if (attrType == null)
				{
					return null;
				}
				object[] attrs = asm.GetCustomAttributes(attrType, inherit: false);
				if (attrs.Length > 0)
				{
					// Only the first attribute is read.
					object attr = attrs[0];
					Type type = attr.GetType();
					PropertyInfo prop = type.GetProperty("FrameworkName");
					if (prop != null)
					{
						return prop.GetValue(attr, null) as string;
					}
				}
				return null;
			}

			private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
			{
				AssemblyName assembly = new AssemblyName(args.Name);
				// Only names with a "System." prefix are redirected. Returning null leaves
				// resolution to fail as usual.
				if (assembly.Name.StartsWith("System."))
				{
					assembly.Version = typeof(object).Assembly.GetName().Version;
					return Assembly.Load(assembly);
				}
				return null;
			}
		}

		private class TargetFrameworkMoniker
		{
			public TargetFrameworkMoniker(string moniker)
			{
				Console.WriteLine(typeof(TargetFrameworkUtilities));

				// A chunk with more than one '=' is skipped, and so are unknown keys. Keys must
				// match the property names exactly. Any key that never appears leaves its property
				// null.
				string[] chunks = moniker.Split(',');
				foreach (string chunk in chunks)
				{
					string[] components = chunk.Split('=');
					switch (components.Length)
					{
						case 1:
							// Name doesn't have a key prefix
							Name = components[0];
							break;
						case 2:
							string key = components[0];
							string value = components[1];
							switch (key)
							{
								case nameof(Version):
									Version = value;
									break;
								case nameof(Profile):
									Profile = value;
									break;
							}
							break;
						default:
							break;
					}
				}
			}

			public string Name
			{
				get;
			}
			public string Version
			{
				get;
			}
			public string Profile
			{
				get;
			}
		}
	}
}
