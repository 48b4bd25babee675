/*
 * Runs the engine process through the inherited ModuleHandler lifecycle while mirroring its
 * enabled state into the per-user EyeTrackingEnabled setting.
 */
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Service
{
    internal sealed class EngineModuleHandler : ModuleHandler
    {
        private readonly IPerUserSettingsHelper _perUserSettingsHelper;

        public EngineModuleHandler(IProcessRunnerFactory processRunnerFactory, ProcessRunnerArgs processRunnerArgs, IPerUserSettingsHelper perUserSettingsHelper) : base(processRunnerFactory, processRunnerArgs)
        {
            _perUserSettingsHelper = perUserSettingsHelper;
        }

        protected override void OnSystemStart(StartCondition startCondition)
        {
            // The setting is written before the base registers the process, so it already reflects
            // the start condition even if registration throws.
            _perUserSettingsHelper.SetPerUserBooleanSetting("EyeTrackingEnabled", startCondition == StartCondition.Enabled);
            base.OnSystemStart(startCondition);
        }

        protected override Task OnSystemDisabled()
        {
            // Only a system disable clears the setting; exit, session end and termination stop the
            // process but leave the setting as it was.
            _perUserSettingsHelper.SetPerUserBooleanSetting("EyeTrackingEnabled", false);
            return base.OnSystemDisabled();
        }
    }
}
