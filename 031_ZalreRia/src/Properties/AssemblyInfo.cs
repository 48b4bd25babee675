using System.Reflection;
using Tobii.Internal.BuildInfo;

// The help text CommandLineParser prints on a bad switch names the entry assembly's company and copyright.
[assembly: AssemblyCompany(CompanyInfo.Company)]
[assembly: AssemblyCopyright("Copyright " + CompanyInfo.Company + " " + CompanyInfo.CopyrightRange)]
