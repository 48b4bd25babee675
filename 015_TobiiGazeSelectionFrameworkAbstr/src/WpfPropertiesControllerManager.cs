/*
 * Chooses the properties controller that matches the eye-tracking client it is given, and owns
 * that controller until disposed. An EyeAssistClient that is already initialized gets an
 * EyeXWpfPropertiesController built from its host and the current app domain's friendly name. A
 * TecSuiteClient gets a QuavaRiaWpfPropertiesController. Any other client, or an EyeAssistClient
 * not initialized at construction, leaves no controller.
 */
using System;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.EyeAssistInteraction;
using Tobii.GazeSelection.FrameworkAbstraction.EyeX;
using Tobii.GazeSelection.FrameworkAbstraction.QuavaRia;
using ZalreRia.SharedComponents.Utilities;
using Tobii.GazeSelection.TecSuiteInteraction;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public class WpfPropertiesControllerManager : DisposableBase
    {
        private readonly IEyeTrackingEngineClient _client;
        private readonly IWpfPropertiesController _wpfPropertiesController = null;
        public WpfPropertiesControllerManager(IEyeTrackingEngineClient client)
        {
            _client = client;

            if (_client is EyeAssistClient)
            {
                EyeAssistClient eyeAssistClient = (EyeAssistClient)_client;

                if (eyeAssistClient.IsInitialized)
                { 
                    var host = eyeAssistClient.Host;

                    _wpfPropertiesController = new EyeXWpfPropertiesController(host, AppDomain.CurrentDomain.FriendlyName);
                }
            }
            else if (_client is TecSuiteClient)
            {
                _wpfPropertiesController = new QuavaRiaWpfPropertiesController();
            }
        }

        public IWpfPropertiesController WpfPropertiesController 
        {
            get 
            {
                // Returns null while the client is not initialized, even when a controller exists.
                if (!_client.IsInitialized) { return null; }
                return _wpfPropertiesController; 
            } 
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);
            // Disposes the controller it created, if there is one.
            if (_wpfPropertiesController != null)
            {
                _wpfPropertiesController.Dispose();
            }
        }
    }
}
