/*
 * Holds the fixed text that names and describes the add-in and its assembly, with no logic of its
 * own.
 */
using System.Resources;
using Microsoft.Win32;

namespace NUnitAddin
{
	internal class NUnitAddinConstants
	{
		public const string PROG_ID = "TestDriven.NET";
        public const string ADDIN_DESCRIPTION = "Point and Test for Visual Studio .NET";
        public const string ADDIN_FRIENDLY_NAME = "TestDriven.NET 2.0";

        /// <summary>
        /// The assembly title and description repeat the add-in name and description verbatim, so
        /// changing one text means editing its twin too.
        /// </summary>
        public const string ASSEMBLY_TITLE = "TestDriven.NET 2.0";
        public const string ASSEMBLY_DESCRIPTION = "Point and Test for Visual Studio .NET";
        public const string ASSEMBLY_COMPANY = "TortaTec <support@vendor.example>";
        public const string ASSEMBLY_PRODUCT = "TestDriven.NET 2.0";
        public const string ASSEMBLY_COPYRIGHT = "Copyright (C) TortaTec 2002-2005";
	}
}
