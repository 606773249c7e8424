using System.Reflection;

namespace TortaTec.PEToolkit {
	public class ImageUtilities {
		/// <summary>
		/// True for an image that must run 32-bit (x86); false for any-CPU or 64-bit.
		/// </summary>
		public static bool Is32Bit(string path) {
			return AssemblyName.GetAssemblyName(path).ProcessorArchitecture == ProcessorArchitecture.X86;
		}
	}
}
