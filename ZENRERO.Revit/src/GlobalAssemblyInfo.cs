using System.Reflection;
using System.Runtime.InteropServices;

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
[assembly: AssemblyVersion("27.1.1.0")]
[assembly: AssemblyFileVersion("27.1.1.0")]

[assembly: AssemblyCompany("Northwind Tools")]
[assembly: AssemblyProduct("ZENRERO.Revit")]
[assembly: AssemblyCopyright("Copyright £ 2025")]
[assembly: AssemblyTitle("ZENRERO.Revit")]

[assembly: ComVisible(false)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZENRERO.Revit.Tests")]
