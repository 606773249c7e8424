/*
 * Converts between a native environment block and a StringDictionary: reading walks
 * null-terminated ANSI "name=value" strings until an empty one, and writing emits sorted entries,
 * each ending in a null character, plus a final null.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace TortaTec.Diagnostics 
{
	internal class EnvironmentBlock
	{
		public static void toStringDictionary(IntPtr bufferPtr, StringDictionary sd) 
		{
			String str = Marshal.PtrToStringAnsi(bufferPtr);
			while(str.Length > 0) 
			{
				char [] splitter = {'='};
				// A value containing '=' also splits into more than two parts and is rejected;
				// "A=B=C" gives three.
				string [] parts = str.Split(splitter);
				
				// '=' should appear only once in the Environment string
				if(parts.Length != 2)
					throw new InvalidOperationException(SR.GetString(SR.EnvironmentBlock));
				
				sd.Add(parts[0], parts[1]);
				// Step past the string's bytes in the ANSI code page and its null terminator.
				bufferPtr = (IntPtr) ((long) bufferPtr + Encoding.Default.GetByteCount(str)+1);
				str = Marshal.PtrToStringAnsi(bufferPtr);
			}
		}

		public static string ToString(StringDictionary sd)
		{
			string[] keys = new string[sd.Count];
			sd.Keys.CopyTo(keys, 0);
			string[] values = new string[sd.Count];
			sd.Values.CopyTo(values, 0);
			// Keys are sorted and the values are reordered with them, so each pair stays together.
			Array.Sort(keys,values,Comparer.Default);
			StringBuilder result = new StringBuilder();
			
			for (int i=0; i < sd.Count; i++)
			{
				result.Append(keys[i]);
				result.Append('=');
				result.Append(values[i]);
				result.Append('\0');
			}
			
			result.Append('\0');

			return result.ToString();

		}
	}
}
