using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Tobii.EyeX.Wpf
{
    /// <summary>
    /// Support class that holds the per-window interactor count and interactor ids.
    /// </summary>
    internal class WindowRefCounter
    {
        // Number of interactors in this window.
        public int Count;

        // The list of interactors in this window.
        public List<string> InteractorIds = new List<string>();
    }
}
