namespace AlneRio.TestRunner {
	using System;
	using System.Reflection;
	using System.Xml;

	/// <summary>
	/// An application configuration file. The document is empty, with no root element, until one
	/// is loaded or merged into it.
	/// </summary>
	public class ConfigDocument {
		const string ASM_NAMESPACE = "urn:schemas-microsoft-com:asm.v1";
		XmlDocument document = new XmlDocument();

		public XmlDocument XmlDocument {
			get { return document; }
		}

		public void Load(string path) {
			document.Load(path);
		}

		public void Save(string path) {
			document.Save(path);
		}

		public bool IsEmpty() {
			return document.DocumentElement == null;
		}

		/// <summary>
		/// Adds a code base for the assembly under /configuration/runtime/assemblyBinding, in place
		/// of any entry of the same name; the rest of the document stays as it was.
		/// </summary>
		public void MergeDependentAssembly(AssemblyName name, string version, string codebase) {
			XmlElement runtime = findOrAppend(findOrAppend(document, "configuration", ""), "runtime", "");
			XmlElement binding = findOrAppend(runtime, "assemblyBinding", ASM_NAMESPACE);

			XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
			mgr.AddNamespace("asm", ASM_NAMESPACE);
			string xpath = "asm:assemblyBinding/asm:dependentAssembly[asm:assemblyIdentity/@name='" + name.Name + "']";
			foreach (XmlNode old in runtime.SelectNodes(xpath, mgr)) {
				old.ParentNode.RemoveChild(old);
			}

			XmlElement dependentAssembly = append(binding, "dependentAssembly");
			XmlElement identity = append(dependentAssembly, "assemblyIdentity");
			identity.SetAttribute("name", name.Name);
			identity.SetAttribute("publicKeyToken", BitConverter.ToString(name.GetPublicKeyToken()).Replace("-", "").ToLower());
			identity.SetAttribute("culture", name.CultureInfo.Name == "" ? "neutral" : name.CultureInfo.Name);
			XmlElement codeBase = append(dependentAssembly, "codeBase");
			codeBase.SetAttribute("version", version);
			codeBase.SetAttribute("href", codebase);
		}

		XmlElement findOrAppend(XmlNode parent, string name, string ns) {
			foreach (XmlNode node in parent.ChildNodes) {
				if (node.LocalName == name && node.NamespaceURI == ns) {
					return (XmlElement)node;
				}
			}
			return (XmlElement)parent.AppendChild(document.CreateElement(name, ns));
		}

		XmlElement append(XmlElement parent, string name) {
			return (XmlElement)parent.AppendChild(document.CreateElement(name, ASM_NAMESPACE));
		}
	}
}
