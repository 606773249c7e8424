namespace AlneRio.Configuration {
	using System;
	using System.Configuration;
	using System.Reflection;

	public class TargetFrameworkInfo {
		AssemblyName assemblyName;
		Version maxVersion;

		public TargetFrameworkInfo(string assemblyName) {
			parseAssemblyName(assemblyName);
		}

		public AssemblyName AssemblyName {
			get { return assemblyName; }
		}
		public Version MaxVersion {
			get { return maxVersion; }
		}
		
		void parseAssemblyName(string name) {
			// System, Version=2.0.0.0-3.5, PublicKeyToken=keyToken

			assemblyName = new AssemblyName();

			// With no comma the whole string is the name, and both versions stay null.
			int commaIdx = name.IndexOf(',');
			if (commaIdx == -1) {
				assemblyName.Name = name;
				return;
			}

			assemblyName.Name = name.Substring(0, commaIdx);
			
			string version = findProperty(name, "Version");
			if (version != null) {
				string[] bits = version.Split('-');

				if ((bits != null) && (bits.Length > 0)) {
					string minVer = bits[0];
					assemblyName.Version = new Version(minVer);
				}
				if (bits.Length > 1) {
					string maxVer = bits[1];
					maxVersion = new Version(maxVer);
				}
			}
		}
			
		static string findProperty(string name, string key) {
			// Culture=..., Version=...

			string key2 = key + "=";
			int idx = name.IndexOf(key2);
			if (idx == -1) {
				return null;
			}
			
			// For "System, Version=2.0, Culture=x" the value runs from after "Version=" up to the
			// next comma, giving "2.0". At the end of the string it runs to the end instead.
			int startIdx = idx + key2.Length;
			int endIdx = name.IndexOf(',', startIdx);
			if (endIdx == -1) {
				endIdx = name.Length;
			}

			string val = name.Substring(startIdx, endIdx - startIdx);
			return val;
		}

		public override string ToString() {
			string val = assemblyName.Name;

			// MaxVersion is written only when a Version exists, and other properties such as
			// PublicKeyToken are not rebuilt.
			if (assemblyName.Version != null) {
				val += ", Version="+assemblyName.Version;
				if (maxVersion != null) {
					val += "-"+maxVersion;
				}
			}				

			return val;
		}
	}
}
