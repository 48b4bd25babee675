/*
 * Maps each wrapper type to a function that builds it from a WPF element, so generic code such as
 * WpfGazeElementCollection can create wrappers of a type it cannot construct directly.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public static class WpfGazeElementFactory
    {
        private static readonly Dictionary<Type, Func<FrameworkElement, IWpfGazeElement>> Creators = new Dictionary<Type, Func<FrameworkElement, IWpfGazeElement>>();

        public static T Create<T>(FrameworkElement element) where T : class, IWpfGazeElement
        {
            // Returns null when no creator is registered for T, or when the creator's result is
            // not a T.
            if (!Creators.ContainsKey(typeof(T))) { return null; }
            return (Creators[typeof(T)](element)) as T;
        }

        public static void RegisterCreator<T>(Func<FrameworkElement, IWpfGazeElement> creator)
        {
            // The first registration for a type wins; later ones are ignored.
            if (Creators.ContainsKey(typeof(T))) { return; }

            Creators[typeof(T)] = creator;
        }
    }
}
