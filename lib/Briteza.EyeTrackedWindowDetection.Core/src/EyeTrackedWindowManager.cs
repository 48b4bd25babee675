using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Briteza.EyeTrackedWindowDetection.Core.RuleProcessing;

namespace Briteza.EyeTrackedWindowDetection.Core
{
    /// <summary>
    /// Marks windows as eye tracked: a window carrying the flag (a window property) is one that
    /// eye-tracking desktop-control programs leave to its own gaze interaction. Windows matching
    /// an ignore rule are never marked.
    /// </summary>
    public class EyeTrackedWindowManager
    {
        public const string EyeTrackedWindowPropertyName = "Briteza.EyeTrackedWindow";

        private readonly IReadOnlyList<IgnoreRule> _ignoreRules;

        public EyeTrackedWindowManager(IEnumerable<IgnoreRule> ignoreRules)
        {
            _ignoreRules = ignoreRules.ToList();
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetProp(IntPtr windowHandle, string name, IntPtr data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RemoveProp(IntPtr windowHandle, string name);

        /// <summary>
        /// Sets the flag on the window; false when a rule ignores the window or it cannot be set.
        /// </summary>
        public bool SetEyeTrackedWindowFlag(IntPtr windowHandle)
        {
            if (_ignoreRules.Any(rule => rule.Matches(windowHandle)))
            {
                return false;
            }

            return SetProp(windowHandle, EyeTrackedWindowPropertyName, new IntPtr(1));
        }

        /// <summary>
        /// Removes the flag; false when the window had none.
        /// </summary>
        public bool UnsetEyeTrackedWindowFlag(IntPtr windowHandle)
        {
            return RemoveProp(windowHandle, EyeTrackedWindowPropertyName) != IntPtr.Zero;
        }
    }
}
