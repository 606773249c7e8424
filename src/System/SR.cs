namespace System {
   /// <summary>
   /// Message strings, looked up by name.
   /// </summary>
   internal class SR {
      internal const string EnvironmentBlock = "EnvironmentBlock";

      internal static string GetString(string name) {
         if (name == EnvironmentBlock)
            return "Each entry of an environment block must hold exactly one '='.";
         return name;
      }
   }
}
