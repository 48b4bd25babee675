/*
 * Holds per-interactor settings and optional hooks that the core and focus manager call. A null
 * position check means a window change always hides the view. A null SetFocusAction falls back to
 * a click, a null focus predicate accepts any focus change, and a zero AfterFocusDelayMs skips the
 * extra sleep.
 */
using System;
using System.Windows;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Settings.Configuration.JustType;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	public class JustTypeGazeAwareBehavior : GazeAwareBehavior
	{
		internal JustTypeGazeAwareBehavior(IInteractor interactor)
		{
			Interactor = interactor;
		}

		public IInteractor Interactor { get; private set; }

		public Func<JustTypeGazeAwareBehavior, Boolean> CanShowVisualizationFunc { get; set; }

		public Func<JustTypeGazeAwareBehavior, Boolean> IsPositionValidFunc { get; set; }

		public Action SetFocusAction { get; set; }

		public Func<AutomationElementWrapper, Boolean> IsDesiredFocusReceiverFunc { get; set; }

		public Int32 AfterFocusDelayMs { get; set; }

		public Thickness VisualizationMargin { get; set; }

		public VisualizationType VisualizationType { get; set; }

		public String Text { get; set; }
	}
}
