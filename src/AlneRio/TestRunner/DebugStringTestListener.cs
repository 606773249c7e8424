/*
 * Turns each finished test summary into attribute-style XML and writes it, prefixed with TEST> and
 * without a trailing newline, to the debug output.
 */
using System.Diagnostics;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class DebugStringTestListener : ITestListener
	{
		XmlTestSerializer _xmlTestSerializer = new XmlTestSerializer();
		public const string TEST_PREFIX = "TEST> ";
		DefaultTraceListener _defaultTraceListener = new DefaultTraceListener();

		public void TestFinished(TestResultSummary summary)
		{
			string test = _xmlTestSerializer.Serialize(summary);
			_defaultTraceListener.Write(TEST_PREFIX + test);
		}
	}
}
