/*
 * Polls a command queue until a command whose index matches arrives or the timeout passes. Every
 * dequeued command that does not match is discarded. The overloads taking a single index wrap the
 * predicate versions, and WaitForResponse keeps only the success flag from WaitForData.
 */
using System;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.CommunicationApis;
using Tobii.AvatarCommunication.Commands;

namespace Tobii.AvatarCommunication.Utilities
{
    public static class CommandQueueExtensions
    {
        public static async Task<bool> WaitForResponse(this ICommandQueue input, CommandIndex waitForIndex,
            TimeSpan timeout, TimeSpan checkInterval)
        {
            return await WaitForResponse(input, (index) => index == waitForIndex, timeout, checkInterval);
        }

        public static async Task<bool> WaitForResponse(this ICommandQueue input, Func<CommandIndex, bool> matchIndex,
            TimeSpan timeout, TimeSpan checkInterval)
        {
            var (Ok, _ ) = await WaitForData(input, matchIndex, timeout, checkInterval);
            return Ok;
        }

        public static async Task<(bool OK, byte[] argument)> WaitForData(this ICommandQueue input, CommandIndex waitForIndex,
            TimeSpan timeout, TimeSpan checkInterval)
        {
            return await WaitForData(input, (index) => index == waitForIndex, timeout, checkInterval);
        }
        public static async Task<(bool OK, byte[] argument)> WaitForData(this ICommandQueue input, Func<CommandIndex, bool> matchIndex,
            TimeSpan timeout, TimeSpan checkInterval)
        {
            var responseWaitStart = DateTime.Now;
            // Elapsed time is checked only before each poll. Because Dequeue itself can wait up to
            // timeout for the lock, the total time can exceed timeout.
            while (DateTime.Now - responseWaitStart < timeout)
            {
                var command = input.Dequeue(timeout);
                if (command != null)
                {
                    if (matchIndex(command.Index))
                        return (true, command.Argument);
                }
                // The delay also runs after a non-matching command. With a 1 s timeout and a 100
                // ms interval there are roughly ten polls.
                await Task.Delay(checkInterval);
            }
            return (false, null);
        }
    }
}
