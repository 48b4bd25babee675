/*
 * Implements a client connection as a pair of server-side named pipes whose names are built from
 * the agent id. One pipe receives the client's messages and the other carries data sent to the
 * client. Initialize reaches OnOpen, which creates and runs both pipes, and messages arriving on
 * the input pipe are passed on through OnMessageReceived. If either pipe closes, the whole
 * connection closes, and OnClose disposes both pipes. When the input pipe connects, the client's
 * process name is looked up and recorded as a usage statistic.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Common.Statistics;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Communication.NamedPipes
{
    internal class NamedPipeClientConnection : ClientConnectionBase
    {
        private readonly string _connectionPipeNameTemplate;

        private static readonly Kernel32Facade Kernel32 = new Kernel32();
        private NamedPipe _inputPipe;
        private NamedPipe _outputPipe;
        private string _name;

        public NamedPipeClientConnection(string agentId, string connectionPipeNameTemplate)
                : base(agentId)
        {
            _connectionPipeNameTemplate = connectionPipeNameTemplate;
        }

        public string PipeName { get; private set; }


        public override void SendData(Stream data)
        {
            _outputPipe.Write(data);
        }

        protected override void OnOpen()
        {
            // For example, template "conn_{0}" with agent "a1" gives "conn_a1", so the pipes are
            // named "conn_a1_I" and "conn_a1_O".
            PipeName = string.Format(_connectionPipeNameTemplate, AgentId);

            _inputPipe = new NamedPipe(PipeName + "_I");
            _outputPipe = new NamedPipe(PipeName + "_O");

            _inputPipe.Connected += OnInputPipeConnected;
            _inputPipe.MessageReceived += OnInputPipeMessageReceived;
            _inputPipe.Closed += InputPipeOnClosed;
            _outputPipe.Closed += OutputPipeOnClosed;

            _inputPipe.Run();
            _outputPipe.Run();
        }

        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            _inputPipe.Connected -= OnInputPipeConnected;
            _inputPipe.MessageReceived -= OnInputPipeMessageReceived;
            _inputPipe.Closed -= InputPipeOnClosed;
            _outputPipe.Closed -= OutputPipeOnClosed;
            _inputPipe.Dispose();
            _outputPipe.Dispose();
        }

        protected override void OnClose()
        {
            // Disposing a pipe raises its Closed event, which calls Close again. That call returns
            // early because the base class has already marked the connection closed.
            _inputPipe.Dispose();
            _outputPipe.Dispose();

            base.OnClose();
        }

        private void OutputPipeOnClosed(object sender, System.EventArgs eventArgs)
        {
            Close();
        }

        private void InputPipeOnClosed(object sender, System.EventArgs eventArgs)
        {
            Close();
            // _name is still null if the client's process name was never found.
            StatisticRecorderWrapper.Record("usages.client.closed", _name);
        }

        private void OnInputPipeConnected(object sender, System.EventArgs e)
        {
            RecordClientConnectionEvent(_inputPipe.Stream);
        }

        private void OnInputPipeMessageReceived(object sender, MessageReceivedEventArgs<Stream> args)
        {
            OnMessageReceived(args.Message);
        }

        private void RecordClientConnectionEvent(PipeStream stream)
        {
            try
            {
                var pipeHandle = stream.SafePipeHandle.DangerousGetHandle();

                // This is the Win32 GetNamedPipeClientProcessId call, which reports the process id
                // of the client end of the pipe.
                if (!Kernel32.GetNamedPipeClientProcessId(pipeHandle, out int clientProcessId))
                {
                    this.LogWarning("Failed to get pipe client process id");
                    return;
                }

                Process clientProcess;
                try
                {
                    clientProcess = Process.GetProcessById(clientProcessId);
                }
                catch (System.ArgumentException e)
                {
                    this.LogWarning("Failed to record client connection event", e);
                    return;
                }

                _name = clientProcess.ProcessName;
                StatisticRecorderWrapper.Record("usages.client.connected", _name);
            }
            catch (System.Exception e)
            {
                this.LogWarning("Failed to record client connection event", e);
            }
        }
    }
}
