/*
 * Base for buttons that hold their command themselves instead of letting Button run it: the
 * Command property is coerced to null and the bound value is kept in ActivationCommand, which
 * Activate executes. Colour, icon variants and text are plain dependency properties for templates
 * to bind.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Briteza.Bundle.Views.Controls.Buttons
{
	public abstract class ActivatableButtonBase : Button
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register
		(
			"Color", typeof(Brush), typeof(ActivatableButtonBase)
		);

		/// <summary>
		/// Registering a new "Command" property on this type hides Button.Command, and its coerce
		/// callback is the only place ActivationCommand is set.
		/// </summary>
		private static readonly DependencyProperty CommandProperty = DependencyProperty.Register
		(
			"Command", typeof(ICommand), typeof(ActivatableButtonBase),
			new PropertyMetadata(null, null, OnCoerceCommand)
		);

		private static readonly DependencyProperty IconProperty = DependencyProperty.Register
		(
			"Icon", typeof(Brush), typeof(ActivatableButtonBase), new PropertyMetadata(null)
		);

		private static readonly DependencyProperty IconActivatedProperty = DependencyProperty.Register
		(
			"IconActivated", typeof(Brush), typeof(ActivatableButtonBase), new PropertyMetadata(null)
		);

		private static readonly DependencyProperty IconDisabledProperty = DependencyProperty.Register
		(
			"IconDisabled", typeof(Brush), typeof(ActivatableButtonBase), new PropertyMetadata(null)
		);

		private static readonly DependencyProperty TextProperty = DependencyProperty.Register
		(
			"Text", typeof(string), typeof(ActivatableButtonBase), new PropertyMetadata(null)
		);

		public Brush Color
		{
			get => (Brush) GetValue(ColorProperty);
			set => SetValue(ColorProperty, value);
		}

		public ICommand Command
		{
			get => (ICommand) GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public Brush Icon
		{
			get => (Brush) GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		public Brush IconActivated
		{
			get => (Brush) GetValue(IconActivatedProperty);
			set => SetValue(IconActivatedProperty, value);
		}

		public Brush IconDisabled
		{
			get => (Brush) GetValue(IconDisabledProperty);
			set => SetValue(IconDisabledProperty, value);
		}

		public string Text
		{
			get => (string) GetValue(TextProperty);
			set => SetValue(TextProperty, value);
		}

		private ICommand ActivationCommand { get; set; }

		public void Activate(object parameter = null)
		{
			// With no argument the button's CommandParameter is passed, and Execute is called
			// directly with no CanExecute check here.
			ActivationCommand?.Execute(parameter ?? CommandParameter);
		}

		private static object OnCoerceCommand(DependencyObject d, object value)
		{
			// Other object types are ignored, and a value that is not an ICommand sets
			// ActivationCommand to null.
			if (d is ActivatableButtonBase buttonBase)
			{
				buttonBase.ActivationCommand = value as ICommand;
			}

			return null;
		}
	}
}
