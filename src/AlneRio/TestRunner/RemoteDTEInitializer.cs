/*
 * Inside the target domain, rebuilds the COM object from its pointer and publishes it as domain
 * data "DTE" until TearDown.
 */
using System;
using System.Runtime.InteropServices;

namespace AlneRio.TestRunner
{
	public class RemoteDTEInitializer : MarshalByRefObject
	{
		object _dte;

		public void SetUp(IntPtr pUnk)
		{
			_dte = Marshal.GetObjectForIUnknown(pUnk);
			AppDomain.CurrentDomain.SetData("DTE", _dte);
		}

		public void TearDown()
		{
			Marshal.ReleaseComObject(_dte);
			AppDomain.CurrentDomain.SetData("DTE", null);
		}
	}
}
