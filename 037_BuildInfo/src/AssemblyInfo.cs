using System;
using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Tobii.EyeX.Common.BaseTheme")]
[assembly: AssemblyDescription("GUI Widget common Theme Management")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyProduct("Tobii.EyeX.Common.BaseTheme")]
[assembly: AssemblyCopyright("Copyright © Tobii 2014")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyFileVersion(Tobii.Internal.BuildInfo.VersionInfo.BuildName)]
[assembly: AssemblyInformationalVersion(Tobii.Internal.BuildInfo.VersionInfo.BuildName)]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("be72721d-3150-4064-8bfc-c0ff78bec514")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion(Tobii.Internal.BuildInfo.VersionInfo.BuildName)]
