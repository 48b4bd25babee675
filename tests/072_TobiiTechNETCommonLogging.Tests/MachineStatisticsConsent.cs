using System;
using System.IO;
using System.Threading;

namespace Tobii.Tech.NETCommon.Logging.Tests
{
    /// <summary>
    /// The statistics consent is one file of the machine, and test programs run side by side: a test
    /// that reads or sets it holds this lock (shared by the test projects that link this file), and
    /// runs on a machine where nobody has consented.
    /// </summary>
    internal sealed class MachineStatisticsConsent : IDisposable
    {
        private static readonly string ConsentFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tobii", "Statistics", "allowstatistics");

        private readonly FileStream _lock = new FileStream(Path.Combine(Path.GetTempPath(), "tobii-statistics-consent.lock"),
            FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);

        public MachineStatisticsConsent()
        {
            while (true)
            {
                try
                {
                    _lock.Lock(0, 1);
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                }
            }
            Withdraw();
        }

        public void Dispose()
        {
            Withdraw();
            _lock.Dispose();
        }

        private static void Withdraw()
        {
            if (File.Exists(ConsentFile))
            {
                File.Delete(ConsentFile);
            }
        }
    }
}
