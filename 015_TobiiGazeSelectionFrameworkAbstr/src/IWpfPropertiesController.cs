/*
 * Defines the framework-neutral contract for attaching gaze settings, commands and callbacks to
 * WPF elements, together with the wrapper type that exposes the underlying element.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
	/// <summary>
	/// The per-element state object that controllers keep for each element they store.
	/// </summary>
	public interface IWpfGazeElement
	{
		FrameworkElement Element { get; }
	}

	/// <summary>
	/// Disposing a controller releases its gaze-framework resources.
	/// </summary>
	public interface IWpfPropertiesController : IDisposable
    {
	    void SetIsActivatable(FrameworkElement element, bool isActivatable);
	    void SetIsGazeAware(FrameworkElement element, bool isGazeAware);
        void SetIgnoreCommandBinding (FrameworkElement element, bool value);
	    void SetActivationMethod(FrameworkElement element, string activationMethod);
	    void SetDwellTime(FrameworkElement element, int dwellTime);
	    void SetIsAlwaysInteractive(FrameworkElement element, bool isAlwaysInteractive);
        void SetActivatedCommand(FrameworkElement element, ICommand command);
        void SetActivatedCommandParameter(FrameworkElement element, object parameter);
        /// <summary>
        /// Remove calls must pass the same callback instance used when adding, since
        /// implementations may key wrappers by it.
        /// </summary>
        void AddActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback);
	    void RemoveActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback);
        void AddHasGazeCallback (FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback);
        void RemoveHasGazeCallback (FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback);
    }
}
