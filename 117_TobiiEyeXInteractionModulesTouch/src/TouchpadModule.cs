/*
 * Plugs the touchpad into the feature toggler by registering three runnables against settings. The
 * service and the behavior controller follow the Touchpad setting, and touch-click follows
 * Touchpad.TouchClick, so each starts and stops with its own switch.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.FeatureToggling;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
	public class TouchpadModule : IModule
	{
		private readonly TouchpadBehaviorController _touchpadBehaviorController;
		private readonly ITouchpadService _touchpadService;
		private readonly TouchClickBehavior _touchClickBehavior;

		public TouchpadModule(TouchClickBehavior touchClickBehavior,
			TouchpadBehaviorController touchpadBehaviorController,
			ITouchpadService touchpadService)
		{
			_touchClickBehavior = touchClickBehavior;
			_touchpadBehaviorController = touchpadBehaviorController;
			_touchpadService = touchpadService;
		}

		public void RegisterFeaturesIn(IFeatureToggler featureToggler)
		{
			// The as-cast yields null for any ITouchpadService that is not a TouchpadService.
			featureToggler.RegisterRunnable(_touchpadService as TouchpadService, s => s.Touchpad);
			featureToggler.RegisterRunnable(_touchClickBehavior, s => s.Touchpad.TouchClick);
			featureToggler.RegisterRunnable(_touchpadBehaviorController, s => s.Touchpad);
		}
	}
}
