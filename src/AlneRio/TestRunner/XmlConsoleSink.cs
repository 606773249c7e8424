using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner
{
	/// <summary>
	/// Given an output stream, extracts serialized objects from the stream.
	/// </summary>
	public class XmlConsoleSink
	{
		XmlReader _xmlReader;
		ITestListener _testListener;
		ITraceListener _traceListener;
		Thread _thread;

		public XmlConsoleSink(TextReader reader, ITestListener testListener, ITraceListener traceListener)
			: this(createXmlReader(reader), testListener, traceListener)
		{
		}

		/// <summary>
		/// The reader must be positioned before the &lt;Tests&gt; root.
		/// </summary>
		public XmlConsoleSink(XmlReader xmlReader, ITestListener testListener, ITraceListener traceListener)
		{
			_xmlReader = xmlReader;
			_testListener = testListener;
			_traceListener = traceListener;
		}

		static XmlReader createXmlReader(TextReader reader)
		{
			XmlTextReader xmlTextReader = new XmlTextReader(reader);
			// Stops the reader from resolving external DTDs or entities named in the stream.
			xmlTextReader.XmlResolver = null;
			return xmlTextReader;
		}

		public void Start()
		{
			_thread = new Thread(new ThreadStart(Run));
			_thread.Start();
		}

		public void Run()
		{
			// The lock is held until the reader reaches EOF.
			lock(this)
			{
				XmlDocument xmlDocument = new XmlDocument();
				while(!_xmlReader.EOF)
				{
					// Depth 0 is the <Tests> root, so only the objects inside it are dispatched.
					if (_xmlReader.Depth > 0 && _xmlReader.NodeType == XmlNodeType.Element)
					{
						switch (_xmlReader.Name)
						{
							case "Line":
								processLine();
								break;
							case "TestResultSummary":
								processTestResultSummary();
								break;
							default:
								Debug.WriteLine("Unknown element " + _xmlReader.Name);
								break;
						}
					}
					if (_xmlReader.NodeType == XmlNodeType.Text)
					{
						_traceListener.WriteLine(_xmlReader.Value);
						_xmlReader.Read();
					}
					else
					{
						_xmlReader.Read();
					}
				}			
			}
		}

		/// <summary>
		/// Returns once the thread that Start began has finished Run or the span has elapsed,
		/// whichever comes first; taking Run's lock instead could win it before that thread did.
		/// </summary>
		public void WaitForExit(TimeSpan span)
		{
			_thread.Join(span);
		}

		void processTestResultSummary()
		{
			XmlSerializer xs = new XmlSerializer(typeof(TestResultSummary));
			// Deserialize consumes the whole element and leaves the reader on the node after it.
			TestResultSummary summary = (TestResultSummary)xs.Deserialize(_xmlReader);
			_testListener.TestFinished(summary);
		}

		void processLine()
		{
			XmlSerializer xs = new XmlSerializer(typeof(Line));
			Line line = (Line)xs.Deserialize(_xmlReader);
			// A Line without a category goes to the overload that takes none.
			if (null != line.Category)
				_traceListener.WriteLine(line.Text, line.Category);
			else
				_traceListener.WriteLine(line.Text);
		}
	}
}
