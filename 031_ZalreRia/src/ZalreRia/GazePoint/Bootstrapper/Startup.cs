/*
 * The entry point names the STA main thread and then runs the Gaze Point App with the command-line
 * arguments.
 */
namespace ZalreRia.GazePoint.Bootstrapper
{
    using System.Threading;

    class Startup
    {
        [System.STAThread]
        public static void Main(string[] args)
        {
            Thread.CurrentThread.Name = "GazePointInstallation_STAThread";
            new App(args).Run();
        }
    }
}
