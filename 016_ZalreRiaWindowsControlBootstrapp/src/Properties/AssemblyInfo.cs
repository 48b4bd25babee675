using System.Reflection;

// The help text CommandLineParser prints on a bad switch names the entry assembly's company and copyright.
[assembly: AssemblyCompany("Tobii AB")]
[assembly: AssemblyCopyright("Copyright Tobii AB 2011-2014")]
