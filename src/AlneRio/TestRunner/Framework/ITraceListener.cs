/*
 * Declares the trace output a runner writes, as text or lines, optionally tagged with a category.
 */
using AlneRio.Framework;

namespace AlneRio.TestRunner.Framework
{
	public interface ITraceListener
	{
		void Write(string text);

		void WriteLine(string text);

		void Write(string text, string category);

		void WriteLine(string text, string category);

		void WriteLine(string text, Category category);
	}
}
