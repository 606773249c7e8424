/*
 * Wraps an ITraceListener and passes each of its five calls, with the same arguments, to the
 * wrapped listener.
 */
using System.Runtime.Serialization.Formatters;
using TortaTec.Remoting;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner 
{
	public class ProxyTraceListener : DisposableByRefObject, ITraceListener
	{
        /// <summary>
        /// This field is set once in the constructor with no null check, so a null listener throws
        /// on its first forwarded call.
        /// </summary>
        private ITraceListener traceListener;

        public ProxyTraceListener(ITraceListener traceListener)
        {
            this.traceListener = traceListener;
        }

        #region ITraceListener Members

        /// <summary>
        /// The members are implemented explicitly, so they can be called only through an
        /// ITraceListener reference.
        /// </summary>
        void ITraceListener.Write(string text)
        {
            this.traceListener.Write(text);
        }

        void ITraceListener.WriteLine(string text)
        {
            this.traceListener.WriteLine(text);
        }

        void ITraceListener.Write(string text, string category)
        {
            this.traceListener.Write(text, category);
        }

        void ITraceListener.WriteLine(string text, string category)
        {
            this.traceListener.WriteLine(text, category);
        }

        /// <summary>
        /// The Category value is passed through as is, not converted to a string.
        /// </summary>
        void ITraceListener.WriteLine(string text, Category category)
        {
            this.traceListener.WriteLine(text, category);
        }

        #endregion
    }
}
