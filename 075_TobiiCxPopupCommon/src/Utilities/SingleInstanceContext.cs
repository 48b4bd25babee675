using System;
using System.Linq;
using Microsoft.VisualBasic.ApplicationServices;
using Tobii.Cx.Popup.Common.Logging;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// Makes it so that the application is only run in one instance. Needs to be extended
    /// and invoked in the Main method of the program.
    /// </summary>
    public abstract class SingleInstanceContext : WindowsFormsApplicationBase
    {
        //The actual application execution context
        private ApplicationBase _application;

        /// <summary>Creates the application instance</summary>
        protected abstract ApplicationBase CreateApplicationInstance();

        /// <inheritdoc />
        protected override bool OnStartup(StartupEventArgs e)
        {
            GlobalInitialize();

            bool success = false;
            try
            {
                _application = CreateApplicationInstance();
                success = true;
            }
            catch (Exception ex)
            {
                Logging.Log.Fatal("Failed to create application instance", ex);
            }

            if (success)
            {
                _application.LoadApplicationResources();
                _application.Run();
            }

            return false;
        }

        /// <inheritdoc />
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs e)
        {
            base.OnStartupNextInstance(e);

            //If we have done the first startup we forward the arguments to the first instance instead
            if (_application != null)
            {
                Logging.Log.Debug("Forwarding program arguments to the running instance");
                try
                {
                    _application.ParseArguments(true, e.CommandLine.ToArray());
                }
                catch (Exception ex)
                {
                    Logging.Log.Error("Forwarding of program arguments failed", ex);
                }
            }
        }

        /// <summary>Should not execute any code that shows windows.</summary>
        protected virtual void GlobalInitialize()
        {
        }

        /// <summary>Creates a new instance of <see cref="SingleInstanceContext" />.</summary>
        protected SingleInstanceContext()
        {
        }
    }
}
