/*
 * Wraps Storyboard.Begin in a Task that completes when the storyboard raises Completed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;

namespace Tobii.Configuration.Common.Extensions
{
    public static class StoryboardExtensions
    {
        public static Task BeginAsync(this Storyboard storyboard, FrameworkElement element, bool controllable = false)
        {
            var promise = new TaskCompletionSource<int>();

            // The handler removes itself before completing the task, so a later run of the same
            // storyboard does not call SetResult again, which would throw.
            EventHandler callback = null;
            callback = (sender, args) =>
            {
                storyboard.Completed -= callback;
                promise.SetResult(0);
            };

            storyboard.Completed += callback;
            storyboard.Begin(element, controllable);
            return promise.Task;
        }
    }
}
