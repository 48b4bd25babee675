/*
 * Contract for sending one command and getting its response, bounded by a cancellation token.
 */
using System;
using System.Threading;
using Tobii.EyeTracking.Integration.Framework.Internal;

namespace Tobii.EyeTracking.Integration.Framework.Client.Internal
{
    internal interface ITestCommandSender : IDisposable
    {
        TestCommandResponse SendCommand(TestCommand command, CancellationToken cancellationToken);
    }
}
