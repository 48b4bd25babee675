/*
 * Carries a ConfigurationStatus as a state-component evaluation error and exposes it both typed
 * and through the untyped interface property.
 */
using Tobii.EyeX.Config;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
	public class ScreenPlaneConfigurationError : IStateComponentEvaluationError
	{
		private readonly ConfigurationStatus _error;

		public ScreenPlaneConfigurationError(ConfigurationStatus error)
		{
			_error = error;
		}

		public ConfigurationStatus Error => _error;
		object IStateComponentEvaluationError.Error => _error;
	}
}
