/*
 * Carries the settings type whose combined constraint level changed, together with its new level,
 * to event handlers and subscriber callbacks.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;

namespace Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl
{
	public class ConstraintChangedEventArgs : EventArgs
	{
		public ConstraintChangedEventArgs(Type type, ConstraintLevel newConstraintLevel)
		{
			NewConstraintLevel = newConstraintLevel;
			Type = type;
		}

		public ConstraintLevel NewConstraintLevel { get; }
		public Type Type { get; }
	}
}
