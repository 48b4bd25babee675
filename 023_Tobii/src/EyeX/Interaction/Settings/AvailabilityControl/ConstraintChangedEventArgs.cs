/*
 * Carries the type whose availability changed, together with its newly computed level, to event
 * handlers and subscribers.
 */
using System;

namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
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
