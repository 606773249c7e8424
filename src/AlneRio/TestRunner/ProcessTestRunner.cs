/*
 * Runs a test assembly out of process. Run gets a MethodInfo for the static run method and packs
 * run's arguments: the runner type's directory, assembly full name and type name, plus the test
 * paths. It hands these, the assembly's bitness and its optional .config document to
 * ProcessInvoker. It then sets up the invoker's start info for redirected, windowless execution,
 * optionally wrapping it in a generated batch file. Finally it starts the process and drains its
 * output. run loads the runner type by name and runs the tests against debug-string listeners.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Xml;

using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class ProcessTestRunner : ITestRunner
	{
		#region Fields
		
		Type _runnerType;
		string _runtimeCommand;
		StringDictionary environmentVariables;

		#endregion

		#region Constructors

		/// <summary>
		/// Sets only the environment variables. Each constructor chain sets at most one of these
		/// and the runtime command, leaving the other null.
		/// </summary>
		public ProcessTestRunner(Type runnerType, StringDictionary environmentVariables) :
			this(runnerType)
		{
			this.environmentVariables = environmentVariables;
		}

		public ProcessTestRunner(Type runnerType, string runtimeCommand) :
			this(runnerType)
		{
			_runtimeCommand = runtimeCommand;
		}

		public ProcessTestRunner(Type runnerType)
		{
			_runnerType = runnerType;
		}
		
		#endregion

		#region ITestRunner Members
		
		public void Dispose()
		{
		}

		public void Abort()
		{
		}

		public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath)
		{
			// The delegate is only used to get a MethodInfo for the private static run method; it
			// is never invoked here.
			RunDelegate runDelegate = new RunDelegate(run);

			MethodInfo method = runDelegate.Method;

			string runnerFile = _runnerType.Assembly.FullName;
			string runnerType = _runnerType.FullName;

			string resolverDirectory = Path.GetDirectoryName(new Uri(_runnerType.Assembly.CodeBase).LocalPath);

			// The order must match run's parameters: resolver directory, assembly full name, type
			// name, test assembly path, test path.
			object[] args = new object[] { resolverDirectory, runnerFile, runnerType, assemblyPath, testPath };

			string sourceDirectory = Path.GetDirectoryName(assemblyPath);

			XmlDocument configurationDocument = new XmlDocument();
			string configurationFile = assemblyPath + ".config";
			if (File.Exists(configurationFile)) configurationDocument.Load(configurationFile);

			// When no .config file exists, the empty document has no root element, so null is
			// passed to the invoker instead.
			if (configurationDocument.DocumentElement == null) configurationDocument = null;

			bool is32Bit = TortaTec.PEToolkit.ImageUtilities.Is32Bit(assemblyPath);

			using (ProcessInvoker invoker = new ProcessInvoker(is32Bit, configurationDocument, method, args, sourceDirectory))
			{
				ProcessStartInfo startInfo = invoker.StartInfo;
				// since we are using UseShellExecute=false this is
				// necessary to prevent an ERROR_DIRECTORY occurring
				// (amongst various other side-effects)
				startInfo.WorkingDirectory = Path.GetDirectoryName(assemblyPath);
				startInfo.UseShellExecute = false;

				startInfo.RedirectStandardOutput = true;
				startInfo.RedirectStandardError = true;
				startInfo.RedirectStandardInput = true;

				if (_runtimeCommand != null)
					useRuntime(_runtimeCommand, startInfo);

				if (environmentVariables != null) 
				{
					foreach(string key in environmentVariables.Keys) 
					{
						// The indexer overwrites any variable of the same name already present in
						// the start info.
						startInfo.EnvironmentVariables[key] = environmentVariables[key];
					}
				}

				startInfo.CreateNoWindow = true;

				// run!
				Process process = Process.Start(startInfo);

				// Stderr is read while stdout is, so a child that fills the stderr pipe first
				// cannot stall both sides.
				System.Threading.Tasks.Task<string> errorReading = process.StandardError.ReadToEndAsync();
				string output = process.StandardOutput.ReadToEnd();
				Debug.WriteLine(output, "Output");

				// Blocks until the stderr read completes; by now stdout has reached end of stream.
				string error = errorReading.Result;
				Debug.WriteLine(error, "Error");

				process.WaitForExit();
				process.Close();

				// Always returns null; output and errors go only to Debug.WriteLine.
				return null;
			}
		}

		private delegate void RunDelegate(string resolverDirectory, string runnerFile, string runnerType, string assemblyPath, string testPath);

		/// <summary>
		/// Substitutes $(TargetPath), $(Arguments) and $(EscapedArguments) in the command template
		/// and writes the result to a batch file. It then points the start info at that file with
		/// no arguments. Example: arguments a "b" give a "b" for $(Arguments) and a \"b\" for
		/// $(EscapedArguments).
		/// </summary>
		private static void useRuntime(string command, ProcessStartInfo startInfo)
		{
			// Appending an empty string turns null Arguments into an empty string, so Replace
			// cannot fail on null.
			string unescapedArguments = startInfo.Arguments + "";
			string escapedArguments = unescapedArguments.Replace("\"", "\\\"");
			
			command = command.Replace("$(TargetPath)", startInfo.FileName);
			command = command.Replace("$(Arguments)", unescapedArguments);
			command = command.Replace("$(EscapedArguments)", escapedArguments);
			
			// The batch file sits beside the target executable with its extension changed to bat
			// and is overwritten each time.
			string temporaryPath = Path.ChangeExtension(startInfo.FileName, "bat");
			
			using (StreamWriter temporary = new StreamWriter(temporaryPath))
			{
				temporary.Write(command);
			}

			startInfo.FileName = temporaryPath;
			startInfo.Arguments = "";
		}

		/// <summary>
		/// Adds the runner's directory to the resolver before loading the runner assembly by full
		/// name; the resolver is disposed once the run returns.
		/// </summary>
		private static void run(string resolverDirectory, string runnerAssemblyName, string runnerTypeName, string assemblyPath, string testPath)
		{
			using (RemoteAssemblyResolver resolver = new RemoteAssemblyResolver())
			{
				resolver.AddDirectory(resolverDirectory);

				Assembly runnerAssembly = Assembly.Load(runnerAssemblyName);

				Type runnerType = runnerAssembly.GetType(runnerTypeName);

				// Passing true lets a non-public parameterless constructor be used.
				ITestRunner runner = (ITestRunner)Activator.CreateInstance(runnerType, true);

				ITestListener testListener = new DebugStringTestListener();
				ITraceListener traceListener = new DebugStringTraceListener();

				runner.Run(testListener, traceListener, assemblyPath, testPath);
			}
		}
		#endregion
	}
}
