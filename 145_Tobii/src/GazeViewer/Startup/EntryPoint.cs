/*
 * Starts the Gaze Viewer WPF application. It creates the App, loads localized strings from the
 * common assembly whose version matches this one, and shares that localizer through a wrapper
 * singleton. It then configures logging, runs the app in single-instance mode keyed by Windows
 * session, and disposes the app once the run returns.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows;
using ZalreRia.SharedComponents.Application;
using ZalreRia.SharedComponents.Localization;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeViewer.Startup
{
    /// <summary>
    /// Entry point for Gaze Viewer.
    /// </summary>
    public static class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The App must exist before Application.Current is read below, because WPF sets
            // Application.Current when the first Application is constructed.
            App application = new App();

            Thread.CurrentThread.Name = "GazeViewer_STAThread";

            // Setup the localization for the Gaze Viewer base assembly.
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            // The common assembly is loaded by name with this assembly's own version.
            Assembly commonAssembly = Assembly.Load(String.Format(CultureInfo.InvariantCulture, "Tobii.GazeViewer.Common, Version={0}, Culture=neutral, PublicKeyToken=null", currentAssembly.GetName().Version));
            LocalizedResourceManager baseLocalizer = new LocalizedResourceManager();
            baseLocalizer.SetSourceAssembly(commonAssembly);
            baseLocalizer.InitializeResources(Application.Current.Resources);

            //Setup LocalizedResourceManager
            Tobii.GazeViewer.Common.LocalizedResourceManagerWrapper.Instance.LocalizedResourceManager = baseLocalizer;

            // Initialize logging support.
            try
            {
                Log.Configure("Gaze Viewer");
            }
            catch (ArgumentNullException)
            {
                // A logging setup failure only shows a warning; startup continues without
                // stopping.
                MessageBox.Show(baseLocalizer.GetTranslation("Error.Logging.NoAccess"), baseLocalizer.GetTranslation("Application.GazeViewer.Name"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Start a single instance Gaze Viewer.
            Log.Info("Starting GazeViewer in single instance mode");
            // The session id makes the instance name differ per session, e.g. session 1 gives
            // "Tobii.GazeViewer_1".
            int currentProcessSessionId = Process.GetCurrentProcess().SessionId;
            application.RunAsSingleInstance("Tobii.GazeViewer_" + currentProcessSessionId, args);

            Log.Info("Gaze Viewer app closing, disposing application instance.");

            // Reached only after RunAsSingleInstance returns.
            application.Dispose();
        }
    }
}
