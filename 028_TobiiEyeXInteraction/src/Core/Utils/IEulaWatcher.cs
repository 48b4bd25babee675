/*
 * Exposes whether the EULA is accepted, plus a change event whose argument is a bool.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Utils
{
	public interface IEulaWatcher
	{
		event EventHandler<bool> EulaAcceptanceChanged;

		bool IsEulaAccepted { get; }
	}
}
