using TortaTec.Remoting;
using AlneRio.TestRunner.Framework;

namespace AlneRio.TestRunner 
{
	/// <summary>
	/// Forwards each finished test unchanged to the wrapped listener, so a remote caller reports
	/// through this object.
	/// </summary>
	public class ProxyTestListener : DisposableByRefObject, ITestListener
	{
        private ITestListener testListener;

        public ProxyTestListener(ITestListener testListener)
        {
            this.testListener = testListener;
        }

        #region ITestListener Members

        void ITestListener.TestFinished(TestResultSummary summary)
        {
            this.testListener.TestFinished(summary);
        }

        #endregion
    }
}
