/*
 * Resolves assemblies that the runtime fails to find by reading codeBase paths from an application
 * config file. The constructor loads that file, by default the first command-line argument plus
 * ".config", and hooks the current AppDomain's AssemblyResolve event. Dispose unhooks it. On each
 * resolve event, FindAssembly matches the requested simple name against the asm.v1
 * dependentAssembly entries and loads from the matching href. It returns null when nothing
 * matches.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters;

namespace AlneRio.TestRunner 
{
	public class AssemblyResolver : IDisposable
	{
        private string _configFile;
        private XmlDocument _doc;

        public AssemblyResolver() : this(Environment.GetCommandLineArgs()[0] + ".config")
		{
		}

        public AssemblyResolver(string configFile)
        {
            _configFile = configFile;
            _doc = new XmlDocument();

            // When the file is null or missing, the document stays empty, so every lookup returns
            // null.
            if (configFile != null && File.Exists(configFile))
            {
                _doc.Load(configFile);
            }

            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Removing a new delegate works because delegates compare equal by target and method.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        #endregion

        public string ConfigFile
        {
            get
            {
                return _configFile;
            }
        }

        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return FindAssembly(args.Name);
        }

        public Assembly FindAssembly(string fullName)
        {
            string name = fullName.Split(new char[] { ',' })[0];
            
            XmlNamespaceManager mgr = new XmlNamespaceManager(_doc.NameTable);
            mgr.AddNamespace("asm", "urn:schemas-microsoft-com:asm.v1");
            string xpath = "/configuration/runtime/asm:assemblyBinding/asm:dependentAssembly/asm:assemblyIdentity[@name='$(AssemblyName)']/../asm:codeBase/@href";
            xpath = xpath.Replace("$(AssemblyName)", name);

            XmlAttribute a = (XmlAttribute) _doc.SelectSingleNode(xpath, mgr);
            if (a == null)
            {
                return null;
            }

            string codeBase = a.Value;

            return Assembly.LoadFrom(codeBase);
        }
    }
}
