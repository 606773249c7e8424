/*
 * Declares the Kernel32 FormatMessage import, with the platform's default character set and the
 * last error kept for Marshal.GetLastWin32Error.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Microsoft.Win32 {
	internal class SafeNativeMethods {
		[DllImport(ExternDll.Kernel32, CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr[] arguments);
	}
}
