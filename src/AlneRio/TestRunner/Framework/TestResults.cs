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
		public TimeSpan TimeSpan;
		public int TotalTests;
	}
}
