/*
 * Builds a Win32Exception from the thread's last Win32 error code, asking FormatMessage for its
 * text and falling back to "Unknown Win32 Error" plus the code when that call returns zero.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TortaTec.Diagnostics {
	public class Win32ExceptionUtilities : Exception {
		public static Win32Exception GetLastWin32Exception() {
			int errorCode = Marshal.GetLastWin32Error();
			string message = GetErrorMessage(errorCode);
			if(message == null)
				message = "Unknown Win32 Error " + errorCode;
			return new Win32Exception(errorCode, message);
		}

		private static string GetErrorMessage(int errorCode) {
			StringBuilder errorMessage = new StringBuilder(1024);
			if (SafeNativeMethods.FormatMessage(0x00001000,
				IntPtr.Zero, errorCode, MakeLangId(0,1), errorMessage, errorMessage.Capacity, new IntPtr[0]) != 0)
				return errorMessage.ToString();
			else
				return null;
		}
		
		private static int MakeLangId(System.UInt16 p, System.UInt16 s) {
			// Packs the sublanguage above the primary language's low 10 bits; (0,1) gives 1 << 10
			// | 0 = 1024.
			return s << 10 | p;
		}
	}
}
