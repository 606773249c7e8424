/*
 * Builds a single TestResultSummary element whose fields are all attributes and returns its markup
 * as a string.
 */
using System;
using System.Xml;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class XmlTestSerializer
	{
		public string Serialize(TestResultSummary summary)
		{
			XmlDocument document = new XmlDocument();
			XmlElement e = document.CreateElement("TestResultSummary");
			e.SetAttribute("IsExecuted", Convert.ToString(summary.IsExecuted));
			e.SetAttribute("IsFailure", Convert.ToString(summary.IsFailure));
			e.SetAttribute("IsSuccess", Convert.ToString(summary.IsSuccess));
			// Null strings are left out as attributes rather than written empty, while booleans
			// always appear as True or False.
			if (null != summary.Message)
				e.SetAttribute("Message", summary.Message);
			if (null != summary.Name)
				e.SetAttribute("Name", summary.Name);
			if (null != summary.StackTrace) 
				e.SetAttribute("StackTrace", summary.StackTrace);
			if (null != summary.TestRunner) 
				e.SetAttribute("TestRunner", summary.TestRunner);
			// The duration is stored as ticks, so 2.5 seconds becomes 25000000.
			e.SetAttribute("TimeSpanTicks", Convert.ToString(summary.TimeSpan.Ticks));
			e.SetAttribute("TotalTests", Convert.ToString(summary.TotalTests));
			document.AppendChild(e);
			return e.OuterXml;
		}

	}
}
