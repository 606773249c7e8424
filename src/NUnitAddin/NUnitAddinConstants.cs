/*
 * Compile-time string constants for the add-in's identifier, display names and assembly metadata.
 */
#region Using


#endregion

namespace NUnitAddin
{
	#region NUnitAddinConstants Class
	
	/// <summary>
	/// Holds only const fields; being internal, these values are visible only within this assembly.
	/// </summary>
	internal class NUnitAddinConstants
	{
		public const string	PROG_ID = "AlneRio.NET";
		public const string	ADDIN_DESCRIPTION = "Point and Test for Visual Studio .NET";
		public const string	ADDIN_FRIENDLY_NAME = "AlneRio.NET 2.0";
		public const string	ASSEMBLY_TITLE = "AlneRio.NET 2.0";
		public const string	ASSEMBLY_DESCRIPTION = "Point and Test for Visual Studio .NET";
		public const string	ASSEMBLY_COMPANY = "TortaTec";
		public const string	ASSEMBLY_PRODUCT = "AlneRio.NET 2.0";
		public const string	ASSEMBLY_COPYRIGHT = "Copyright (C) TortaTec 2002-2005";
	}
	
	#endregion
}
