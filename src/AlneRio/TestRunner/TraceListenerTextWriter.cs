/*
 * Adapts a TextWriter to an ITraceListener. Written text collects in a buffer, and each finished
 * line goes to the listener in one call, tagged with the writer's category, which is Info unless
 * another is given.
 */
using System.IO;
using System.Text;

using AlneRio.TestRunner.Framework;
using Category = AlneRio.Framework.Category;

namespace AlneRio.TestRunner {
	public class TraceListenerTextWriter : TextWriter {

		private ITraceListener _traceListener;
		private Category _category;

		private StringBuilder _builder = new StringBuilder();

		public TraceListenerTextWriter(ITraceListener traceListener) : this(traceListener, Category.Info) {
		}

		public TraceListenerTextWriter(ITraceListener traceListener, Category category) {
			_traceListener = traceListener;
			_category = category;
		}

		public override void Write(char c) {
			Write(c.ToString());
		}

		public override void WriteLine(string s) {
			Write(s);
			WriteLine();
		}

		public override void Write(string s) {
			_builder.Append(s);
		}

		/// <summary>
		/// Sends even an empty buffer, so a bare WriteLine emits an empty line; the builder is
		/// replaced first so the next line starts clean.
		/// </summary>
		public override void WriteLine() {
			string str = _builder.ToString();
			_builder = new StringBuilder();
			_traceListener.WriteLine(str, _category);
		}

		/// <summary>
		/// Unlike WriteLine, this passes on only leftover text, so flushing after a finished line
		/// sends nothing.
		/// </summary>
		public override void Flush() {
			if (_builder.Length > 0) {
				string str = _builder.ToString();
				_builder = new StringBuilder();
				_traceListener.WriteLine(str, _category);
			}
		}

		public override System.Text.Encoding Encoding {
			get {return System.Text.Encoding.Default;}
		}
	}
}
