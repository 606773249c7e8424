/*
 * Passes a COM object's IUnknown pointer into another application domain, where a
 * RemoteDTEInitializer created there holds it until Dispose tears it down; a null object does
 * nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace AlneRio.TestRunner
{
	public class DTEInitializer : IDisposable
	{
		RemoteDTEInitializer _remoteDTEInit;

		public DTEInitializer() {}

		public DTEInitializer(object dte, AppDomain domain)
		{
			if(dte != null)
			{
				IntPtr pUnk = Marshal.GetIUnknownForObject(dte);

				Type type = typeof(RemoteDTEInitializer);

				_remoteDTEInit = (RemoteDTEInitializer) domain.CreateInstanceFromAndUnwrap(type.Assembly.CodeBase, type.FullName);
				_remoteDTEInit.SetUp(pUnk);
			}
		}

		void IDisposable.Dispose()
		{
			if(_remoteDTEInit != null)
				_remoteDTEInit.TearDown();
		}
	}
}
