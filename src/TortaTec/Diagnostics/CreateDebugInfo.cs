/*
 * Mirrors the Win32 debug-event records for process and thread creation as plain structs; field
 * order and types must match the native layout, since structs default to sequential layout.
 */
using System;

namespace TortaTec.Diagnostics {
    public struct CREATE_PROCESS_DEBUG_INFO {
        public IntPtr hFile;
        public IntPtr hProcess;
        public IntPtr hThread;
        public IntPtr lpBaseOfImage;
        public uint dwDebugInfoFileOffset;
        public uint nDebugInfoSize;
        public IntPtr lpThreadLocalBase;
        public IntPtr lpStartAddress;
        public IntPtr lpImageName;
        public ushort fUnicode;
    }

    public struct CREATE_THREAD_DEBUG_INFO {
        public IntPtr hThread;
        public IntPtr lpThreadLocalBase;
        public IntPtr lpStartAddress;
    }
}
