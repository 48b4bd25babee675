using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    /// <summary>
    /// Lets a call site drop a task on purpose without a warning about the result being unused.
    /// </summary>
    public static class TaskExtensions
    {
        // This is a workaround since .NET framework does not have a way
        // to indicate explicitly that you don't want to await a task.
        public static void Forget(this Task self)
        {
            // Intentionally left blank
        }
    }
}
