/*
 * Lets any WPF Window be made topmost with extension-call syntax via WindowUtils.SetTopMost.
 */
using System.Windows;
using Tobii.Configuration.Common.Utils;

namespace Tobii.Configuration.Common.Extensions
{
    public static class WindowExtensions
    {
        public static void SetTopmostStatus(this Window instance)
        {
            WindowUtils.SetTopMost(instance);
        }
    }
}
