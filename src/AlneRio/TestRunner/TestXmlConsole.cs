/*
 * Exercises XmlConsole by writing a plain object and a filled-in test summary inside one Init
 * scope, so standard error receives a Tests element around two serialized elements; nothing is
 * asserted.
 */
using System;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class TestXmlConsole
	{
		public class TestClass
		{
			public string One;
			public string Two;
		}

		public void TestSingleton()
		{
			using (IDisposable d = XmlConsole.Init())
			{
				TestClass test = new TestClass();
				test .One = "1";
				test.Two = "2";
				XmlConsole.WriteLine(test);

				TestResultSummary summary = new TestResultSummary();
				summary.IsExecuted = true;
				summary.IsFailure = true;
				summary.IsSuccess = false;
				summary.Message = "message";
				summary.Name = "Name";
				summary.StackTrace = "trace";
				summary.TimeSpan = TimeSpan.FromSeconds(2.5);
				XmlConsole.WriteLine(summary);
			}
		}
	}
}
