/*
 * Passes every trace call straight to a DefaultTraceListener, so text and categories reach the
 * debug output unchanged.
 */
using System.Diagnostics;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class DebugStringTraceListener : ITraceListener
	{
		DefaultTraceListener _defaultTraceListener = new DefaultTraceListener();
		public void WriteLine(string text, string category)
		{
			_defaultTraceListener.WriteLine(text, category);
		}

		public void WriteLine(string text, Category category)
		{
			// The Category overload reuses the string-category path by passing the value's
			// ToString form as the category name.
			WriteLine(text, category.ToString());
		}

		public void WriteLine(string text)
		{
			_defaultTraceListener.WriteLine(text);
		}

		public void Write(string text, string category)
		{
			_defaultTraceListener.Write(text, category);
		}

		public void Write(string text)
		{
			_defaultTraceListener.Write(text);
		}
	}
}
