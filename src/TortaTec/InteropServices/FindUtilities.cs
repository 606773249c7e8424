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
			ArrayList al = new ArrayList();	
			IntPtr i = Marshal.GetIUnknownForObject(ob);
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
						int hr = Marshal.QueryInterface(i, ref interfaceGuid, out result);
						if(result != IntPtr.Zero) {
							Marshal.Release(result);
							al.Add(t);
						}
					}
				}
			}
			Marshal.Release(i);
			return (Type[]) al.ToArray(typeof(Type));
		}
	}
}
