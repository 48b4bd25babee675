/*
 * Start and stop contract for a spinner whose Changed event carries an integer.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage
{
    public interface ISpinnerUpdater
    {
        event EventHandler<int> Changed;
        void Start();
        void Stop();
    }
}
