// Stands in for the Burn engine's start of the front-end host: runs the wizard with no window,
// accepting the licence for the user. Arguments: "installed" (the product is already there), "fail"
// (the apply fails).
using System;
using System.Linq;
using Frontend.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Frontend
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var engine = new BurnEngine
            {
                InstalledState = args.Contains("installed") ? PackageState.Present : PackageState.Absent,
                ApplyStatus = args.Contains("fail") ? unchecked((int)0x80070643) : 0
            };
            var host = new Host(engine, "Example Product");
            host.Shell.ActivationProcessed += (s, e) => Console.WriteLine("Page: " + e.Item.GetType().Name);

            host.Start();
            engine.RunPending();

            if (host.Shell.ActiveItem is LicenseAgreementPageViewModel licence)
            {
                licence.Agree = true;
                licence.NextButton();
                engine.RunPending();
            }

            Console.WriteLine("Last page: " + host.Shell.ActiveItem?.GetType().Name);
            return host.Shell.ActiveItem is ErrorPageViewModel ? 1 : 0;
        }
    }
}
