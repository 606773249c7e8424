/*
 * Raises managed events from a Win32 debugging session and writes the other debug events to the
 * Debug output. Start polls WaitForDebugEvent and hands each event to processDebugEvent, which
 * switches on the event code and then resumes the reporting thread with ContinueDebugEvent. The
 * create-process event stores the debuggee's process handle in _processes by process id. Later
 * events look that handle up to read strings from the debuggee's memory for the DllLoad,
 * CreateProcess and DebugString events. dwContinueStatus and seenInitialBP carry state from one
 * event to the next, and exit ends the loop once the watched process reports its exit.
 */
namespace TortaTec.Diagnostics
{
	using System;
	using System.Text;
	using System.Diagnostics;
	using System.ComponentModel;
    using System.Runtime.InteropServices;
    using TortaTec.Diagnostics;
    using Microsoft.Win32;

    /// <summary>
    /// Carries the text that OnDebugStringEvent reads from the debuggee for one output-debug-string
    /// event.
    /// </summary>
    public class DebugStringEventArgs : EventArgs
	{
		private string _outputString;

		public DebugStringEventArgs(string outputString)
        {
            this._outputString = outputString;
        }

		public string OutputString
		{
			get {return _outputString;}
		}
	}

	/// <summary>
	/// Either value can be null, because OnCreateProcessEvent passes null for any string whose
	/// parsing failed.
	/// </summary>
	public class CreateProcessEventArgs : EventArgs 
	{
		private string _commandLine;
		private string _fileName;

		public CreateProcessEventArgs(string fileName, string commandLine)
		{
			this._commandLine = commandLine;
			this._fileName = fileName;
		}

		public string CommandLine
		{
			get	{return _commandLine;}
		}

		public string FileName
		{
			get	{return _fileName;}
		}
	}
	
	/// <summary>
	/// ProcessId is left at zero by the constructor and is assigned afterwards by OnDllLoadEvent.
	/// </summary>
	public class DllLoadEventArgs : EventArgs
	{
		private string _dllName;
		private int _processId;
		
		public DllLoadEventArgs(string dllName)
		{
			this._dllName = dllName;
		}

		public string DllName
		{
			get {return _dllName;}
		}

		public int ProcessId
		{
			get {return _processId;}
			set	{_processId=value;}
		}
	}

	public class DebugWatcher
	{				
		/// <summary>
		/// STATUS_BREAKPOINT and EXCEPTION_BREAKPOINT hold the same value, and only
		/// STATUS_BREAKPOINT is compared. ERROR_SEM_TIMEOUT is the error that Start treats as a
		/// timed-out wait.
		/// </summary>
		private const uint DBG_CONTINUE = 0x00010002;
		private const uint STATUS_BREAKPOINT = 0x80000003;
		private const uint EXCEPTION_BREAKPOINT = 0x80000003;
		private const uint DBG_EXCEPTION_NOT_HANDLED = 0x80010001;
		private const int ERROR_SEM_TIMEOUT = 121;

		// Imports for debugging
		[DllImport("Kernel32.dll", EntryPoint="ReadProcessMemory", SetLastError=true)]
		public static extern bool ReadProcessMemoryLPWStr(IntPtr hProcess, IntPtr lpBaseAddress, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpBuffer, int nSize, out int lpNumberOfBytesRead);

		/// <summary>
		/// These overloads share one entry point and differ only in how the buffer is marshalled.
		/// The LPWStr one above decodes UTF-16, and this one copies raw bytes.
		/// </summary>
		[DllImport("Kernel32.dll", CharSet=CharSet.Ansi, EntryPoint="ReadProcessMemory", SetLastError=true)]
		public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] byte[] lpBuffer, int nSize, out int lpNumberOfBytesRead);

		[DllImport("Kernel32.dll", EntryPoint="ReadProcessMemory", SetLastError=true)]
		public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] char[] lpBuffer, int nSize, out int lpNumberOfBytesRead);

		[DllImport("Kernel32.dll", EntryPoint="ReadProcessMemory", SetLastError=true)]
		public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, StringBuilder lpBuffer, int nSize, out int lpNumberOfBytesRead);

		/// <summary>
		/// Reads a pointer-sized value out of the debuggee, which OnDllLoadEvent uses to
		/// dereference lpImageName.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint="ReadProcessMemory", SetLastError=true)]
		public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, out IntPtr lpBuffer, int nSize, out int lpNumberOfBytesRead);

		/// <summary>
		/// Maps process id to process handle. Lookups unbox the entry to IntPtr, so an id with no
		/// entry throws, and Start's catch logs that.
		/// </summary>
		private System.Collections.IDictionary _processes = new System.Collections.Hashtable();
		private Process _process;
		/// <summary>
		/// Set only by the exit-process event of _process, which ends the loop in Start.
		/// </summary>
		private bool exit=false;
		/// <summary>
		/// Marks each process whose first breakpoint has been seen; any non-null value, here "*",
		/// counts as seen.
		/// </summary>
		private System.Collections.IDictionary seenInitialBP=new System.Collections.Hashtable();
		/// <summary>
		/// Persists across events. Output-string, thread and exit events do not assign it, so they
		/// resume with whatever status the previous event left.
		/// </summary>
		private uint dwContinueStatus=DBG_CONTINUE;

		/// <summary>
		/// Only the Id of this process is used, to decide which exit-process event stops Start.
		/// </summary>
		public DebugWatcher(Process process)
		{
			_process=process;
		}

		/// <summary>
		/// Subscribes only DebugString and DllLoad; CreateProcess must be subscribed directly.
		/// </summary>
		public void AddListener(IDebugListener debugListener)
		{
			DebugString += new DebugStringEventHandler(debugListener.DebugString);
			DllLoad += new DllLoadEventHandler(debugListener.DllLoad);

		}

		/// <summary>
		/// Blocks the calling thread until the watched process exits.
		/// </summary>
		public void Start()
		{
			// These initial values are replaced by each WaitForDebugEvent call, which fills
			// event_i as an out parameter.
			DEBUG_EVENT event_i = new DEBUG_EVENT();
			event_i.u.LoadDll = new LOAD_DLL_DEBUG_INFO();
			event_i.u.CreateThread = new CREATE_THREAD_DEBUG_INFO();
			event_i.dwDebugEventCode=0;
			
			// Debug Loop
			while (!exit)
			{
				// Set once an event has arrived, so the catch below can resume its thread.
				bool received = false;
				try 
				{
					// Wait up to one second for a debugging event to occur.
					if (NativeMethods.WaitForDebugEvent(out event_i, 1000) == false)
					{
						// Get the error
						Win32Exception ex = Win32ExceptionUtilities.GetLastWin32Exception();
						int errorCode = ex.NativeErrorCode;
						// Only the timeout is tolerated; the loop polls again. Any other error is
						// rethrown, then logged by the catch below.
						if (errorCode != ERROR_SEM_TIMEOUT)
						{
							System.Diagnostics.Debug.WriteLine(ex.NativeErrorCode.ToString("x"), "ErrorCode");
							throw ex;
						}

						continue;
					}
				
					// Process the debugging event code.
					received = true;
					// processDebugEvent resumes the thread itself; the catch resumes it only when
					// processing throws.
					processDebugEvent(event_i);

				}
				catch (Exception ex)
				{
					// Swallowing keeps the loop alive, so one bad event does not end the session;
					// the event's thread is resumed, or the debuggee would stay suspended.
					System.Diagnostics.Debug.WriteLine(ex);
					if (received)
						NativeMethods.ContinueDebugEvent(event_i.dwProcessId, event_i.dwThreadId, dwContinueStatus);
				}
			}
		}

		/// <summary>
		/// Dispatches one event by code, updates _processes, seenInitialBP or exit, then resumes
		/// the reporting thread with the current dwContinueStatus.
		/// </summary>
		private void processDebugEvent(DEBUG_EVENT dEvt)
		{
			switch (dEvt.dwDebugEventCode)
			{
				case DebugEventCode.CREATE_PROCESS_DEBUG_EVENT: 
					OnCreateProcessEvent(dEvt.u.CreateProcessInfo);
					// Stored after the listeners run, so later events of this process can read its
					// memory. The image file handle in the event is closed because it is not used.
					_processes[dEvt.dwProcessId]=dEvt.u.CreateProcessInfo.hProcess;
					VERIFY(Microsoft.Win32.SafeNativeMethods.CloseHandle(dEvt.u.CreateProcessInfo.hFile));
					dwContinueStatus = DBG_CONTINUE;
					break;
				case DebugEventCode.LOAD_DLL_DEBUG_EVENT:
					VERIFY(Microsoft.Win32.SafeNativeMethods.CloseHandle(dEvt.u.LoadDll.hFile));
					// The handle recorded at create-process time is needed because the image name
					// lives in the debuggee's address space.
					OnDllLoadEvent((IntPtr)_processes[dEvt.dwProcessId], dEvt);
					dwContinueStatus = DBG_CONTINUE;
					break;
				case DebugEventCode.EXCEPTION_DEBUG_EVENT:
					DisplayExceptionEvent((IntPtr)_processes[dEvt.dwProcessId],dEvt.u.Exception);
					uint code=dEvt.u.Exception.ExceptionRecord.ExceptionCode;
					// Example: process 42's first breakpoint finds no entry, records "*", and
					// continues with DBG_CONTINUE. A second breakpoint in process 42, or any other
					// exception, is passed on as not handled.
					if (code == STATUS_BREAKPOINT
						&& seenInitialBP[dEvt.dwProcessId]==null)
					{
						seenInitialBP[dEvt.dwProcessId]="*";
						dwContinueStatus=DBG_CONTINUE;

					}
					else
						dwContinueStatus = DBG_EXCEPTION_NOT_HANDLED;

					break;
				case DebugEventCode.OUTPUT_DEBUG_STRING_EVENT: 
					OnDebugStringEvent((IntPtr)_processes[dEvt.dwProcessId], dEvt.u.DebugString);
					break;
				case DebugEventCode.CREATE_THREAD_DEBUG_EVENT: 
					DisplayCreateThreadEvent((IntPtr)_processes[dEvt.dwProcessId], dEvt.u.CreateThread);
					break;
				case DebugEventCode.EXIT_THREAD_DEBUG_EVENT:
					DisplayExitThreadEvent((IntPtr)_processes[dEvt.dwProcessId], dEvt.u.ExitThread);
					break;
				case DebugEventCode.EXIT_PROCESS_DEBUG_EVENT:
					DisplayExitProcessEvent((IntPtr)_processes[dEvt.dwProcessId], dEvt.u.ExitProcess);
					// dwProcessId is cast to compare with Process.Id, so exits of other debugged
					// processes do not end the loop.
					if((int)dEvt.dwProcessId == _process.Id) exit = true;
					break;
				default:
					dwContinueStatus = DBG_CONTINUE;
					break;
			}				
			
			// Resume executing the thread that reported the debugging event.
			if (NativeMethods.ContinueDebugEvent(dEvt.dwProcessId, 
				dEvt.dwThreadId, dwContinueStatus) == false) 
			{
				throw Win32ExceptionUtilities.GetLastWin32Exception();					
			}
		}

		/// <summary>
		/// Turns a false Win32 result into an exception built from the last Win32 error.
		/// </summary>
		protected void VERIFY(bool okay)
		{
			if (okay == false)
				throw Win32ExceptionUtilities.GetLastWin32Exception();
		}

		#region DllLoadEvent
		/// <summary>
		/// lpImageName points to a pointer in the debuggee. The first read fetches that pointer as
		/// 4 bytes, and the second reads the UTF-16 name it points to.
		/// </summary>
		protected void OnDllLoadEvent(IntPtr hProcess,DEBUG_EVENT dEvt)
		{
			if(DllLoad!=null)
			{
				LOAD_DLL_DEBUG_INFO dllDebugInfo=dEvt.u.LoadDll;
				IntPtr ptr;
				int read;
				VERIFY(ReadProcessMemory(hProcess, dllDebugInfo.lpImageName, out ptr, 4, out read));
				// The capacity caps the name that ReadProcessMemoryLPWStr can return.
				int bufSize=260;
				StringBuilder buf=new StringBuilder(bufSize);
				VERIFY(ReadProcessMemoryLPWStr(hProcess, ptr, buf, bufSize, out read));
				DllLoadEventArgs args=new DllLoadEventArgs(buf.ToString());
				args.ProcessId=(int)dEvt.dwProcessId;
				DllLoad(this, args);
			}
		}	
		public event DllLoadEventHandler DllLoad;
		#endregion

		#region CreateProcessEvent
		/// <summary>
		/// Reads one page of the debuggee around a fixed address and walks consecutive
		/// null-terminated UTF-16 strings. The first string is skipped, the second becomes the
		/// application and the third the command line, and the next two are discarded.
		/// </summary>
		protected void OnCreateProcessEvent(CREATE_PROCESS_DEBUG_INFO createProcess)
		{
			if(CreateProcess!=null)
			{
				// Blindly guess the location of the loader pointer
				int address=0x00020498;

				IntPtr hProcess = createProcess.hProcess;
				NativeMethods.MEMORY_BASIC_INFORMATION32 memInfo;				
				// VirtualQueryEx yields the base of the region containing the address, so the page
				// read below starts there.
				VERIFY(NativeMethods.VirtualQueryEx(
					hProcess, 
					(IntPtr)address,
					out memInfo,
					(UIntPtr) Marshal.SizeOf(typeof(NativeMethods.MEMORY_BASIC_INFORMATION32))));

				NativeMethods.SYSTEM_INFO sysInfo;
				NativeMethods.GetSystemInfo(out sysInfo);
				int pageSize = sysInfo.PageSize;

				byte[] buffer = new byte[pageSize];				
				int read;

				VERIFY(ReadProcessMemory(hProcess, 
					(IntPtr)memInfo.BaseAddress,
					buffer,
					pageSize, out read));

				// Example: a base of 0x1000 and an address of 0x1010 give an offset of 16 into
				// buffer.
				int offset = address - memInfo.BaseAddress;
				// This first parse is outside any try, so a missing terminator, where wcslen
				// returns -1 and GetString gets -2, throws out of the method.
				int length=wcslen(buffer, offset);
				string temp = new System.Text.UnicodeEncoding().GetString(buffer, offset, length*2);
				// Skips the characters plus the terminator; for example, a length of 5 advances 12
				// bytes. A following empty pair is then skipped too.
				offset += (length+1)*2;
				if(buffer[offset]==0 && buffer[offset+1]==0)
					offset+=2;

				string application=null;
				// Each later string has its own try, so one failure leaves only that value null
				// and the event is still raised.
				try
				{
					length=wcslen(buffer, offset);
					temp = new System.Text.UnicodeEncoding().GetString(buffer, offset, length*2);
					offset += (length+1)*2;
					if(buffer[offset]==0 && buffer[offset+1]==0)
						offset+=2;
					application = temp;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex);
				}

				string commandLine=null;
				try
				{
					length=wcslen(buffer, offset);
					temp = new System.Text.UnicodeEncoding().GetString(buffer, offset, length*2);
					offset += (length+1)*2;
					if(buffer[offset]==0 && buffer[offset+1]==0)
						offset+=2;
					commandLine = temp;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex);
				}

				// Discard two unicode strings.
				try
				{
					length=wcslen(buffer, offset);
					temp = new System.Text.UnicodeEncoding().GetString(buffer, offset, length*2);
					offset += (length+1)*2;
					if(buffer[offset]==0 && buffer[offset+1]==0)
						offset+=2;
			
					length=wcslen(buffer, offset);
					temp = new System.Text.UnicodeEncoding().GetString(buffer, offset, length*2);
					offset += (length+1)*2;
					if(buffer[offset]==0 && buffer[offset+1]==0)
						offset+=2;
				}
				catch(Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex);
				}

				CreateProcess(this, new CreateProcessEventArgs(application, commandLine));
			}
		}	
		public event CreateProcessEventHandler CreateProcess;

		/// <summary>
		/// Counts UTF-16 code units from offset up to the first zero byte pair. Example: bytes 41
		/// 00 42 00 00 00 give 2. Returns -1 if no pair is found before the end.
		/// </summary>
		static int wcslen(byte[] bytes, int offset)
		{
			int len=0;
			for(int i=offset; i<bytes.Length; i+=2)
			{
				if(bytes[i]==0 && bytes[i+1]==0)
					return len;
				else
					len++;
			}
			return -1;
		}
		#endregion

		#region CreateThreadEvent
		/// <summary>
		/// Only writes the thread's handle and addresses to the Debug output.
		/// </summary>
		protected void DisplayCreateThreadEvent(IntPtr hProcess,CREATE_THREAD_DEBUG_INFO createThread)
		{
			System.Diagnostics.Debug.WriteLine("hThread=" + createThread.hThread + ", lpThreadLocalBase=" + createThread.lpThreadLocalBase + ", lpStartAddress=" + createThread.lpStartAddress);
		}
		#endregion

		#region ExitThreadEvent
		/// <summary>
		/// Writes the thread's exit code to the Debug output.
		/// </summary>
		protected void DisplayExitThreadEvent(IntPtr hProcess,EXIT_THREAD_DEBUG_INFO exitThread)
		{
			System.Diagnostics.Debug.WriteLine("dwExitCode=" + exitThread.dwExitCode);
		}
		#endregion

		#region ExitProcessEvent
		/// <summary>
		/// Writes the process's exit code to the Debug output; stopping the loop is done in
		/// processDebugEvent.
		/// </summary>
		protected void DisplayExitProcessEvent(IntPtr hProcess,EXIT_PROCESS_DEBUG_INFO exitProcess)
		{
			System.Diagnostics.Debug.WriteLine("dwExitCode=" + exitProcess.dwExitCode);
		}
		#endregion

		#region ExceptionEvent
		protected void DisplayExceptionEvent(IntPtr hProcess, EXCEPTION_DEBUG_INFO exception)
		{
			System.Diagnostics.Debug.WriteLine("dwFirstChance=" + exception.dwFirstChance 
				+ ", ExceptionAddress=" + exception.ExceptionRecord.ExceptionAddress 
				+ ", ExceptionCode=" + (ExceptionCode) exception.ExceptionRecord.ExceptionCode
				+ ", ExceptionFlags=" + exception.ExceptionRecord.ExceptionFlags
				+ ", ExceptionRecord=" + exception.ExceptionRecord.ExceptionRecord
				+ ", NumberParameters=" + exception.ExceptionRecord.NumberParameters);
		}
		#endregion

		#region DebugStringEvent
		/// <summary>
		/// The debuggee's memory is read only when a listener is subscribed.
		/// </summary>
		protected void OnDebugStringEvent(IntPtr hProcess, OUTPUT_DEBUG_STRING_INFO debugString)
		{
			if(DebugString!=null)
			{				
				string outputString = ReadString(hProcess, debugString.fUnicode, debugString.lpDebugStringData, debugString.nDebugStringLength);
				DebugStringEventArgs args = new DebugStringEventArgs(outputString);
				DebugString(this, args);
			}
		}
		
		public event DebugStringEventHandler DebugString;
		#endregion

		/// <summary>
		/// nDebugStringLength serves as both the StringBuilder capacity and the size argument to
		/// ReadProcessMemory. A failed read throws an Exception whose message is "False".
		/// </summary>
		public static string ReadString(IntPtr hProcess, short fUnicode, IntPtr lpDebugStringData, short nDebugStringLength)
		{
			int outputLength;
			bool status;
			// By specification,fUnicode should be interpreted as “TRUE or FALSE”, and
			// it should not be assumed to be these values. It should be tested against 
			// zero instead.
			if(fUnicode!=0) 
			{
				StringBuilder bufUnicode=new StringBuilder(nDebugStringLength);
				status=ReadProcessMemoryLPWStr(hProcess, lpDebugStringData, bufUnicode, nDebugStringLength, out outputLength);
				if(!status)
					throw new System.Exception(status+"");
				return bufUnicode.ToString();
			}
			else
			{
				StringBuilder bufAnsi=new StringBuilder(nDebugStringLength);
				status=ReadProcessMemory(hProcess, lpDebugStringData, bufAnsi, nDebugStringLength, out outputLength);
				if(!status)
					throw new System.Exception(status+"");
				return bufAnsi.ToString();
			}
		}
	}
}
