using System.Threading;

namespace TortaTec.Diagnostics
{
	/// <summary>
	/// Disposing never closes the handle; whoever supplied it must close it.
	/// </summary>
	internal class ProcessWaitHandle : WaitHandle
	{
		/// <summary>
		/// Does nothing, so the underlying process handle is not closed
		/// when the wait handle is disposed.
		/// </summary>
		protected override void Dispose(bool explicitDisposing)
		{
		}
	}
}
