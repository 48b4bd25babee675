// Stands in for the DPInst driver package installer (dpinst-amd64.exe / dpinst-x86.exe), a Windows
// program: it installs nothing, it appends the arguments it was started with as one line to
// "<own file name>.args.txt" beside itself and exits with 0.
using System;
using System.IO;
using System.Reflection;

namespace DPInst
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var location = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(location + ".args.txt", string.Join(" ", args) + Environment.NewLine);
            return 0;
        }
    }
}
