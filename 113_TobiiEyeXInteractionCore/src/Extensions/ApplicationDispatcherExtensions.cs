/*
 * Extension that queues an action on the current WPF application's dispatcher at Normal priority
 * and returns at once; when there is no Application object, the action runs synchronously on the
 * calling thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class ApplicationDispatcherExtensions
    {
        public static void CurrentDispatcherBeginInvoke(this Action action)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher?.BeginInvoke(action, DispatcherPriority.Normal);
            }
            else
            {
                action();
            }
        }
    }
}
