using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using System.Xml;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// Places the helper program in sourceDirectory under a name of its own, with the
	/// configuration as its .config, and sets up a start that calls method with args in the new
	/// process. Dispose removes what was written there.
	/// </summary>
	public class ProcessInvoker : IDisposable
	{
		ProcessStartInfo _startInfo;
		string _fileName;

		public ProcessInvoker(bool is32Bit, XmlDocument configurationDocument, MethodInfo method, object[] args, string sourceDirectory)
		{
			// Both builds of the helper sit beside this assembly where it was built; CodeBase, unlike
			// Location, is not a shadow copy.
			string hostName = is32Bit ? "AlneRio.ProcessHost32" : "AlneRio.ProcessHost";
			string hostFile = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ProcessInvoker).Assembly.CodeBase).LocalPath), hostName + ".exe");

			_fileName = Path.Combine(sourceDirectory, hostName + "." + Guid.NewGuid().ToString("N") + ".exe");
			File.Copy(hostFile, _fileName);

			if (configurationDocument != null)
				configurationDocument.Save(_fileName + ".config");

			StringBuilder arguments = new StringBuilder();
			arguments.Append(quote(new Uri(method.DeclaringType.Assembly.CodeBase).LocalPath));
			arguments.Append(" " + quote(method.DeclaringType.FullName));
			arguments.Append(" " + quote(method.Name));
			foreach (object arg in args)
			{
				arguments.Append(" " + quote(Convert.ToString(arg)));
			}

			_startInfo = new ProcessStartInfo(_fileName, arguments.ToString());
		}

		static string quote(string argument)
		{
			return "\"" + argument.Replace("\"", "\\\"") + "\"";
		}

		public ProcessStartInfo StartInfo
		{
			get { return _startInfo; }
		}

		public void Dispose()
		{
			// The runtime wrapper .bat, where one was used, shares the helper's base name.
			foreach (string file in new string[] { _fileName, _fileName + ".config", Path.ChangeExtension(_fileName, "bat") })
			{
				if (File.Exists(file))
					File.Delete(file);
			}
		}
	}
}
