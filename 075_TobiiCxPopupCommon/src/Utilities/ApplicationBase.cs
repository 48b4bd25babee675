using System;
using System.Linq;
using System.Windows;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// A pop-up program's WPF application, run by a <see cref="SingleInstanceContext"/>: Run
    /// initializes it, hands it the program arguments, runs its dispatcher until it shuts down and
    /// then cleans up. Later launches hand their arguments on through ParseArguments.
    /// </summary>
    public abstract class ApplicationBase : System.Windows.Application
    {
        /// <summary>
        /// Handles the program arguments; isForwarding is true when they come from a later launch.
        /// </summary>
        public abstract void ParseArguments(bool isForwarding, string[] args);

        /// <summary>Sets up the application before it handles its arguments.</summary>
        protected abstract void Initialize();

        /// <summary>Loads the application's resource dictionaries.</summary>
        public virtual void LoadApplicationResources()
        {
        }

        /// <summary>Releases what the application holds after its dispatcher has stopped.</summary>
        protected virtual void CleanUp()
        {
        }

        public new int Run()
        {
            Initialize();
            ParseArguments(false, Environment.GetCommandLineArgs().Skip(1).ToArray());
            try
            {
                return base.Run();
            }
            finally
            {
                CleanUp();
            }
        }

        protected void LoadResourceDictionary(string uri)
        {
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri(uri, UriKind.Absolute) });
        }
    }
}
