/*
 * Exposes a native controller library to the service host as a plugin that MEF discovers through
 * the Export attribute. Init, StartAsync and Stop forward straight to native calls. ReceiveMessage
 * copies each message body into unmanaged memory for the native side and stops the plugin when a
 * shutdown message arrives.
 */
using System;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using Tobii.Service.Plugin.Interface;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeXController.Wrapper
{
    [Export(typeof(ITobiiServicePlugin))]
    public sealed class EyeXControllerWrapper : ITobiiServicePlugin
    {
        public string Name
        {
            get { return "EyeXControllerPlugin"; }
        }

        #region events

        public event EventHandler<ITobiiServiceMessage> MessageAvailable;

        public event EventHandler<string> LogInfoMessageAvailable;

        public event EventHandler<string> LogWarningMessageAvailable;

        public event EventHandler<string> LogErrorMessageAvailable;

        public event EventHandler<string> LogDebugMessageAvailable;

        public event EventHandler<StatisticsRecordEventArgs> StatisticsRecordAvailable;

        #endregion


        /// <summary>
        /// The handle is passed by reference, so native code gets the address of this local copy,
        /// and anything it writes there never reaches the caller.
        /// </summary>
        public void Init(IntPtr serviceHandle)
        {
            NativeMethods.tsi_init(ref serviceHandle);
        }

        public void StartAsync()
        {
            NativeMethods.tsi_start_async();
        }

        public void Stop()
        {
            NativeMethods.tsi_stop();
        }

        public void ReceiveMessage(ITobiiServiceMessage serviceMessage)
        {
            if (serviceMessage.MessageBody != null)
            {
                // The buffer is sized from the body's marshaled layout, not its managed size,
                // because StructureToPtr writes that layout; false is passed since the new block
                // holds no earlier structure to release.
                var serviceMessageUnmanaged = Marshal.AllocHGlobal(Marshal.SizeOf(serviceMessage.MessageBody));
                Marshal.StructureToPtr(serviceMessage.MessageBody, serviceMessageUnmanaged, false);

                // The pointer is valid only for the length of this call, because the block is
                // freed right after it returns.
                NativeMethods.tsi_receive_message((int)serviceMessage.MessageType, serviceMessageUnmanaged);

                Marshal.FreeHGlobal(serviceMessageUnmanaged);
            }

            // This check sits outside the null test, so a shutdown message with no body still
            // stops the plugin.
            if (serviceMessage.MessageType == MessageType.ShutDown)
            {
                this.LogInfo("Stopping EyeX Controller Service plugin");
                Stop();
            }
        }
    }
}
