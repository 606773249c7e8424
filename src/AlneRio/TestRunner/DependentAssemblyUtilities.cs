/*
 * Adds assemblies that are not in the GAC to a config document as dependent-assembly entries, and
 * finds an assembly file by name in a directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Soap;

namespace AlneRio.TestRunner 
{
    public class DependentAssemblyUtilities
    {
        public static void MergeDependentAssembly(ConfigDocument doc, Assembly assembly)
        {
            // GAC assemblies are skipped and get no entry.
            if (!assembly.GlobalAssemblyCache)
            {
                AssemblyName name = assembly.GetName();
                byte[] publicKeyToken = name.GetPublicKeyToken();
                // A null or empty public key token means there is no strong name, so the merge
                // stops with an exception.
                if (publicKeyToken == null || publicKeyToken.Length == 0)
                {
                    throw new ApplicationException("Assembly at '" + assembly.CodeBase + "' doesn't have a strong name.");
                }

                string version = name.Version.ToString();
                string codebase = assembly.CodeBase;

                doc.MergeDependentAssembly(name, version, codebase);
            }
        }

        internal static string getAssemblyFileByName(string name, string dir)
        {
            // The .dll file is tried before the .exe file, and the method throws if neither
            // exists.
            string path = Path.Combine(dir, name + ".dll");
            if (File.Exists(path))
            {
                return path;
            }
            path = Path.Combine(dir, name + ".exe");
            if (File.Exists(path))
            {
                return path;
            }
            throw new ApplicationException("Couldn't find assembly with name '" + name + "' in directory '" + dir + "'");
        }
    }
}
