/*
 * A remote object whose lease never expires; Dispose ends it by disconnecting it from remoting.
 */
using System;
using System.Runtime.Remoting;

namespace TortaTec.Remoting {

	public class DisposableByRefObject : MarshalByRefObject, IDisposable {
		public DisposableByRefObject() {
		}

		public void Dispose() {
			RemotingServices.Disconnect(this);
		}

		public override object InitializeLifetimeService() {
			return null;
		}
	}
}
