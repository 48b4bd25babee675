/*
 * Hooks one maps window agent into the agent held by a StarProcessAgentManager while the feature
 * runs. The constructor passes every injected service except the manager straight into a new
 * MapsWindowAgent, so the feature keeps no other state. Running adds that one instance to the
 * manager's current Agent, and halting removes the same instance.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Generic;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.Maps
{
  internal class MapsFeature : RunnableBase
  {
    private readonly StarProcessAgentManager _starProcessAgentManager;
    /// <summary>
    /// Built once in the constructor and never replaced, so the instance removed in OnHalt is the
    /// one added in OnRun.
    /// </summary>
    private readonly MapsWindowAgent _mapsWindowAgent;

    public MapsFeature(StarProcessAgentManager starProcessAgentManager,
                       User32Facade user32Facade, IInputEmulationProvider inputEmulationProvider, 
                       IInputEngine inputEngine,
                       IGenericPanRunnerFactory genericPanRunnerFactory, IThrottledInvoker startPanDelay,
                       IUserSettings userSettings, ICommandSender commandSender, 
                       IThrottledInvoker stopPanDelay, IGazeManager gazeManager, 
                       IThrottledInvoker checkSidePanelOpenedDelay,
                       IThrottledInvoker updateMapInteractorSizeDelay,
                       IThrottledInvoker tryFindMapsProcessDelay,
                       IEyeTrackingScreenProvider eyeTrackingScreenProvider,
                       IWindowLocator windowLocator,
                       ICursorConcealManager cursorConcealManager,
                       ICursorPositionManager cursorPositionManager,
                       WindowCommandSender windowCommandSender)
    {
      // Only the manager is kept, and its Agent is looked up again on each run or halt.
      _starProcessAgentManager = starProcessAgentManager;
      _mapsWindowAgent = new MapsWindowAgent(user32Facade, inputEmulationProvider, inputEngine, 
                                             genericPanRunnerFactory, startPanDelay, userSettings,
                                             commandSender, stopPanDelay, gazeManager, 
                                             checkSidePanelOpenedDelay, 
                                             updateMapInteractorSizeDelay, tryFindMapsProcessDelay,
                                             eyeTrackingScreenProvider, windowLocator,
                                             cursorConcealManager, cursorPositionManager, windowCommandSender);
    }

    protected override void OnRun()
    {
      // Agent is read at call time rather than cached, so whichever agent the manager holds now
      // receives the window agent.
      _starProcessAgentManager.Agent.AddWindowAgent(_mapsWindowAgent);
    }

    protected override void OnHalt()
    {
      // Agent is read again here, so removal targets whichever agent the manager holds at halt
      // time, passing the instance OnRun added.
      _starProcessAgentManager.Agent.RemoveWindowAgent(_mapsWindowAgent);
    }
  }
}
