using System;
using System.ComponentModel;
using System.Windows;

namespace Tobii.EyeX.Interaction.UI.Common.Utils
{
    public static class DesignTimeHelper
    {
        /// <summary>
        /// Checks that the object has been instantiated during design time and if so, invokes design time code.
        /// Throws and exception if we are not in Design Mode.
        /// </summary>
        /// <param name="action"></param>
        public static void ExecuteIfDesignTimeAndThrowIfNot(Action action)
        {
            // A new parentless DependencyObject reads the property's default value, which only the
            // designer sets to true.
            if (!DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                throw new Exception("You were trying to invoke design time code during execution. This can happen if your real constructor has parameters that are not registered in the IoC Container.");
            }

            // Runs only after the check has passed, so the action never runs at runtime.
            action.Invoke();
        }
    }
}
