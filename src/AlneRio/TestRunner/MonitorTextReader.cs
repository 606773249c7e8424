#define TRACE
using System;
using System.IO;
using System.Threading;
using System.Runtime.Serialization.Formatters;
using TortaTec.Remoting;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner 
{
	public class MonitorTextReader
	{
        private TextReader _reader;
        private Category _category;
        private ITraceListener _traceListener;
        private Thread _thread;

        public MonitorTextReader(StreamReader reader, ITraceListener traceListener)
            : this(reader, Category.Output, traceListener)
        {
        }

        public MonitorTextReader(StreamReader reader, Category category, ITraceListener traceListener)
        {
            _reader = reader;
            _category = category;
            _traceListener = traceListener;
            _thread = new Thread(new ThreadStart(monitor));
            _thread.Start();
        }

        private void monitor()
        {
            // The lock is held until ReadLine returns null at end of stream.
            lock (this)
            {
                while (true)
                {
                    string line = _reader.ReadLine();
                    if (line == null)
                        break;
                    _traceListener.WriteLine(line, _category);
                }
            }
        }

        public void WaitForExit(TimeSpan span)
        {
			// Returns once the thread has read to the end or the span has elapsed; the caller is not
			// told which. Joining it, rather than taking the lock, cannot return before it starts.
			_thread.Join(span);
        }
    }
}
