/*
 * Holds constant file names of the native libraries for platform invoke declarations.
 */
namespace System {
   internal class ExternDll {
      internal const string DLLPREFIX = "";
      internal const string DLLSUFFIX = ".dll";

      public const string Kernel32 = "Kernel32.dll";
      public const string User32 = "User32.dll";
   }
}
