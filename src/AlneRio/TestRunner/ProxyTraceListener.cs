using System.Runtime.Serialization.Formatters;
using TortaTec.Remoting;
using AlneRio.Framework;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner 
{
	/// <summary>
	/// Forwards each line unchanged to the wrapped listener, so a remote caller writes through this
	/// object.
	/// </summary>
	public class ProxyTraceListener : DisposableByRefObject, ITraceListener
	{
        private ITraceListener traceListener;

        public ProxyTraceListener(ITraceListener traceListener)
        {
            this.traceListener = traceListener;
        }

        #region ITraceListener Members

        void ITraceListener.WriteLine(string text, Category category)
        {
            this.traceListener.WriteLine(text, category);
        }

        #endregion
    }
}
