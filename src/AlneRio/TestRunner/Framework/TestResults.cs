/*
 * Serializable records for a test run's outcome and its output lines, shaped for XmlSerializer;
 * the summary also carries elapsed time, stored in XML as a tick count.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

using AlneRio.Framework;
using Category = AlneRio.Framework.Category;

namespace AlneRio.TestRunner.Framework {
	[Serializable]
	public class TestRunResult {
		public string Name;
		public string Message;
		public string StackTrace;
		public string TestRunner;
		public bool IsExecuted;
		public bool IsFailure;
		public bool IsSuccess;
		public int TotalTests;
	}

	public class Line {
		public string Text;
		/// <summary>
		/// A null category is written as an element marked xsi:nil rather than being left out.
		/// </summary>
		[XmlElement(IsNullable=true)]
		public string Category;
	}

	[Serializable]
	public class TestResultSummary {
		public string Name;
		public string Message;
		public string StackTrace;
		public string TestRunner;
		public bool IsExecuted;
		public bool IsFailure;
		public bool IsSuccess;
		/// <summary>
		/// XmlSerializer skips this field; TimeSpanTicks below reads and writes it, so 1.5 seconds
		/// round-trips as 15000000.
		/// </summary>
		[XmlIgnore]
		public TimeSpan TimeSpan;
		public int TotalTests;

		/// <summary>
		/// XmlSerializer writes a TimeSpan with no value, so the XML form carries its ticks.
		/// </summary>
		public long TimeSpanTicks {
			get { return TimeSpan.Ticks; }
			set { TimeSpan = new TimeSpan(value); }
		}
	}
}
