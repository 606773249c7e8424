using System;
using System.Xml.Serialization;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// This class serializes TestResultSummary instances to Console.Error.
	/// </summary>
	public class XmlConsoleTestListener : MarshalByRefObject, ITestListener
	{
		#region ITestListener Members

		/// <summary>
		/// Called through remoting, this runs in the process that created the listener, so the
		/// result goes to that process's error stream.
		/// </summary>
		void ITestListener.TestFinished(TestResultSummary summary)
		{
			XmlConsole.WriteLine(summary);
		}

		#endregion
	}
}
