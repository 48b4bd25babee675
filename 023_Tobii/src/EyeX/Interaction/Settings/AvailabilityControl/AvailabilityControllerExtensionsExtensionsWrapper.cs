/*
 * Answers whether a type is enabled by building the controller's is-enabled check and running it
 * at once.
 */
namespace Tobii.EyeX.Interaction.Settings.AvailabilityControl
{
	public class AvailabilityControllerExtensionsExtensionsWrapper : IAvailabilityControllerExtensionsWrapper
	{
		private readonly IAvailabilityController _availabilityController;

		public AvailabilityControllerExtensionsExtensionsWrapper(IAvailabilityController availabilityController)
		{
			_availabilityController = availabilityController;
		}

		/// <summary>
		/// If T was never registered, the check throws InvalidOperationException.
		/// </summary>
		public bool IsEnabled<T>()
		{
			return _availabilityController.CreateIsEnabledFunc<T>().Invoke();
		}
	}
}
