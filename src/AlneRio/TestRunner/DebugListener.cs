/*
 * Routes debugger events to two listeners: output strings prefixed "TEST> " carry XML that is
 * deserialized into a test result summary for the test listener, while other output, loaded DLL
 * names and process command lines go to the trace listener.
 */
using System;
using TortaTec.Diagnostics;

namespace AlneRio.TestRunner
{
	public class DebugListener {
		AlneRio.TestRunner.Framework.ITestListener _testListener;
		
		AlneRio.TestRunner.Framework.ITraceListener _traceListener;
		
		XmlTestSerializer _xmlTestSerializer = new XmlTestSerializer();
		
		public DebugListener(AlneRio.TestRunner.Framework.ITestListener testListener, AlneRio.TestRunner.Framework.ITraceListener traceListener) {
			_testListener = testListener;
			_traceListener = traceListener;
		}
		
		public void DebugString(object source, TortaTec.Diagnostics.DebugStringEventArgs args) {
			string message = args.OutputString;
			// Plain output uses Write, not WriteLine, so text reaches the trace listener as it
			// arrived.
			if(message.StartsWith("TEST> ")) {
				try {
					string resultXml = message.Substring("TEST> ".Length);
					AlneRio.TestRunner.Framework.TestResultSummary result = _xmlTestSerializer.Deserialize(resultXml);
					_testListener.TestFinished(result);
				} catch(Exception e) {
					_traceListener.WriteLine(e.ToString());
				}
			} else
				_traceListener.Write(message);
		}
		
		public void DllLoad(object source, TortaTec.Diagnostics.DllLoadEventArgs args) {
			_traceListener.WriteLine(args.DllName, "DllLoad");
		}
		
		public void CreateProcess(object source, TortaTec.Diagnostics.CreateProcessEventArgs args) {
			_traceListener.WriteLine(args.CommandLine, "CreateProcess");
		}
	}
}
