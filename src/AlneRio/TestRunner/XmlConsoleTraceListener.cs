/*
 * Buffers trace text with its category and emits it through XmlConsole as Line elements when a
 * line ends or the category changes.
 */
using System;
using System.Xml.Serialization;
using System.Text;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	public class XmlConsoleTraceListener : MarshalByRefObject, ITraceListener
	{
		string _category = null;
		StringBuilder _text = new StringBuilder();

		#region ITraceListener Members
		void ITraceListener.Write(string text)
		{
			((ITraceListener) this).Write(text, null);
		}

		void ITraceListener.WriteLine(string text)
		{
			((ITraceListener) this).WriteLine(text, null);
		}

		void ITraceListener.Write(string text, string category)
		{
			// A category switch flushes the pending text as its own Line under the old category,
			// even when that text is empty, before starting a new buffer.
			if (_category != category)
			{
				((ITraceListener) this).WriteLine(string.Empty, _category);
				_text = new StringBuilder(text);
				_category = category;
			}
			else
			{
				_text.Append(text);
			}
		}

		void ITraceListener.WriteLine(string text, string category)
		{
			if (_category != category)
			{
				Line line = new Line();
				line.Text = _text.ToString();
				line.Category = _category;
				XmlConsole.WriteLine(line);
				_text = new StringBuilder(text);
				_category = category;
			}
			else
			{
				_text.Append(text);
			}

			// Example: Write("a","x") then WriteLine("b","y") emits a under x, then b under y;
			// with the same category it emits ab once.
			Line l2 = new Line();
			l2.Text = _text.ToString();
			l2.Category = _category;
			XmlConsole.WriteLine(l2);
			_text = new StringBuilder();
		}

		void ITraceListener.WriteLine(string text, Category category)
		{
			((ITraceListener) this).WriteLine(text, category.ToString());
		}
		#endregion
	}
}
