/*
 * Finds which interface types a COM-visible object supports by asking its IUnknown for the GUID of
 * every interface type in the loaded assemblies.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Reflection;

namespace TortaTec.InteropServices {
	internal class FindUtilities {
		private FindUtilities() {
		}

		public static Type[] FindInterfaces(object ob) {
			ArrayList interfaces = new ArrayList();	
			IntPtr pUnk = Marshal.GetIUnknownForObject(ob);
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try {
					types = a.GetTypes();
				} catch(ReflectionTypeLoadException ex) {
					types = ex.Types;
					foreach(Exception e in ex.LoaderExceptions) {
						new DefaultTraceListener().WriteLine(e.Message);
					}
				}
				foreach(Type t in types) {
					if(t == null) {
						continue;
					}
					if(t.IsInterface) {
						IntPtr result;
						Guid interfaceGuid = t.GUID;
						Marshal.QueryInterface(pUnk, ref interfaceGuid, out result);
						if(result != IntPtr.Zero) {
							// A successful QueryInterface adds a reference, so it is released at
							// once; only the answer is kept.
							Marshal.Release(result);
							interfaces.Add(t);
						}
					}
				}
			}
			Marshal.Release(pUnk);
			return (Type[]) interfaces.ToArray(typeof(Type));
		}
	}
}
