/*
 * Runs the handshake side of a keyboard-state publisher over named pipes. Start loops, accepting
 * one client at a time on a fixed subscribe pipe; for each client it looks up the process id,
 * creates, starts and records a Subscriber with a per-process pipe name, and writes that name back
 * so the client can connect to its dedicated pipe. Publish stores the message as the latest and
 * sends it to every recorded subscriber, and new subscribers get that stored message when they
 * connect. Stop cancels the loop, closes the pipe being waited on and disposes all subscribers, so
 * it needs Start to have run first.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class KeyboardPublishService : DisposableBase
    {
        /// <summary>
        /// Well-known name clients open first, used only to hand out a dedicated pipe name.
        /// </summary>
        private const string SubscribePipeName = "EyeX_Keyboard_Subscribe_Pipe";

        private readonly Kernel32Facade _kernel32;
        private readonly ObservableCollection<Subscriber> _subscribers = new ObservableCollection<Subscriber>();
        
        private CancellationToken _cancel;
        private CancellationTokenSource _cancelSource;
        private NamedPipeServerStream _subscribePipe;
        /// <summary>
        /// Starts empty, so a subscriber connecting before any Publish is sent an empty string.
        /// </summary>
        private string _lastPublished = string.Empty;

        public KeyboardPublishService(Kernel32Facade kernel32)
        {
            _kernel32 = kernel32;
        }

        public ObservableCollection<Subscriber> Subscribers{get{return this._subscribers;}}

        /// <summary>
        /// Each Listener call serves a single connection and disposes its pipe, so a fresh server
        /// instance is created per client; the returned task completes only after Stop cancels.
        /// </summary>
        public async Task Start()
        {
            _cancelSource = new CancellationTokenSource();
            _cancel = _cancelSource.Token;

            while (!_cancel.IsCancellationRequested)
            {
                await Listener();
            }
        }

        public void Stop()
        {
            // Cancelling before closing means that when the pending wait fails on the closed pipe,
            // the Start loop sees cancellation and opens no new pipe.
            _cancelSource.Cancel();
            if (_subscribePipe != null) 
            {
                _subscribePipe.Close();
            }
            foreach (var subscriber in Subscribers)
            {
                subscriber.Dispose();
            }
            Subscribers.Clear();
        }
        

        public Task Publish(string message)
        {
            // Stored before sending so that subscribers connecting later receive this message
            // through their getter.
            _lastPublished = message;

            return Task.WhenAll(Subscribers.Select(subscriber => subscriber.Send(message)));
        }

        private async Task Listener()
        {
            // Allows one server instance, so clients are handled one after another.
            using (_subscribePipe = new NamedPipeServerStream(SubscribePipeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                try
                {
                    await Task.Factory.FromAsync(_subscribePipe.BeginWaitForConnection, _subscribePipe.EndWaitForConnection, null);
                }
                catch
                {
                    // Any wait failure, including the one caused by Stop closing the pipe, ends
                    // this round with no subscriber.
                    return;
                }

                if (_cancel.IsCancellationRequested) return;
                await CreateDedicatedPublishPipeFor(_subscribePipe);

                if (_subscribePipe.IsConnected)
                {
                    _subscribePipe.Disconnect();
                }
            }
        }

        private async Task CreateDedicatedPublishPipeFor(PipeStream subscribePipe)
        {
            int processId;
            var pointer = subscribePipe.SafePipeHandle.DangerousGetHandle();
            // The client's process id keys the subscriber; if it can't be read, the client gets no
            // reply.
            if (!_kernel32.GetNamedPipeClientProcessId(pointer, out processId)) return;

            // One subscriber per process, so a second handshake from process 1234 gets no reply
            // and the existing pipe is kept.
            if (Subscribers.Any(x => x.ProcessId == processId))
            {
                return;
            }
            
            // For process 1234 this gives "EyeX_Keyboard_Subscription_Pipe_1234".
            var identification = "EyeX_Keyboard_Subscription_Pipe_" + processId.ToString(CultureInfo.InvariantCulture);

            var subscriber = new Subscriber(processId, identification, () => _lastPublished);
            Subscribers.Add(subscriber);
            // Started before replying so the dedicated pipe is already waiting when the client
            // reads the name.
            subscriber.Run();

            var reply = Encoding.UTF8.GetBytes(identification);
            try
            {
                await subscribePipe.WriteAsync(reply, 0, reply.Length, _cancel).ConfigureAwait(false);
                await subscribePipe.FlushAsync(_cancel);
            }
            catch
            {
                // Without the reply the client can't learn the name, so the subscriber is dropped
                // and disposed.
                if (Subscribers.Remove(subscriber))
                {
                    subscriber.Dispose();
                }
            }
        }
    }
}
