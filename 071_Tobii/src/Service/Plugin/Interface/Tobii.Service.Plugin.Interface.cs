/*
 * Defines the contract between a host service and its plug-ins. The host calls Init with a native
 * service handle, then StartAsync, and later Stop, and it pushes messages in through
 * ReceiveMessage. A plug-in answers only by raising events for messages, four log levels and
 * statistics records. Messages pair a MessageType with a boxed struct body such as
 * ScmControlMessageBody or StringBody. TobiiServicePlugin supplies the lifecycle, running DoInit
 * inside Init and DoRun on a background thread.
 */
namespace Tobii.Service.Plugin.Interface
{
    public class StatisticsRecordEventArgs : System.EventArgs
    {
        public string Key;
        public System.Collections.Generic.List<object> Arguments = new System.Collections.Generic.List<object>();
        public StatisticsRecordEventArgs(string key, params object[] arguments)
        {
            Key = key;
            // An empty params list gives an empty Arguments list; an explicit null array makes
            // AddRange throw ArgumentNullException.
            Arguments.AddRange(arguments);
        }
    }
    public class TobiiServiceMessage : ITobiiServiceMessage
    {
        /// <summary>
        /// The private constructor leaves CreateMessage as the only way to build a message, so both
        /// properties are always set together.
        /// </summary>
        private TobiiServiceMessage()
        {
        }
        /// <summary>
        /// The struct constraint means the body is boxed into MessageBody, and a receiver must
        /// unbox it to the exact struct type its MessageType implies.
        /// </summary>
        public static TobiiServiceMessage CreateMessage<T>(MessageType type, T body) where T : struct
        {
            return new TobiiServiceMessage { MessageType = type, MessageBody = body };
        }
        public MessageType MessageType { get; private set; }
        public object MessageBody { get; private set; }
    }
    public abstract class TobiiServicePlugin : ITobiiServicePlugin
    {
        public event System.EventHandler<ITobiiServiceMessage> MessageAvailable;
        public event System.EventHandler<string> LogInfoMessageAvailable;
        public event System.EventHandler<string> LogWarningMessageAvailable;
        public event System.EventHandler<string> LogErrorMessageAvailable;
        public event System.EventHandler<string> LogDebugMessageAvailable;
        public event System.EventHandler<StatisticsRecordEventArgs> StatisticsRecordAvailable;
        public abstract string Name { get; }
        protected System.IntPtr ServiceHandle { get; private set; }
        public void Init(System.IntPtr serviceHandle)
        {
            // The handle is stored before DoInit runs, so DoInit can already use ServiceHandle.
            ServiceHandle = serviceHandle;
            try
            {
                DoInit();
            }
            catch (System.Exception ex)
            {
                SendLogErrorMessage("Failed to init plugin " + Name + ": " + ex.Message);
                // The error is logged first, then rethrown with its stack intact, so the host
                // still sees the failure.
                throw;
            }
        }
        protected virtual void DoInit()
        {
        }
        public void StartAsync()
        {
            // The call returns at once and keeps no reference to the thread. Because the thread is
            // a background thread, it does not keep the process alive, and Stop ends the work only
            // through OnStop making DoRun return.
            new System.Threading.Thread(Run) { IsBackground = true }.Start();
        }
        public void Stop()
        {
            OnStop();
        }
        protected void Run()
        {
            try
            {
                DoRun();
            }
            catch (System.Exception ex)
            {
                // No caller waits on this thread, so the exception is reported through the error
                // log and then swallowed.
                SendLogErrorMessage("Failed to run plugin " + Name + ": " + ex.Message);
            }
        }
        protected abstract void DoRun();
        protected abstract void OnStop();
        public abstract void ReceiveMessage(ITobiiServiceMessage serviceMessage);
        protected void SendMessage(ITobiiServiceMessage serviceMessage)
        {
            // This and the log senders raise their events without a null check, so the host must
            // subscribe to them before Init, or the first send throws NullReferenceException.
            MessageAvailable.Invoke(this, serviceMessage);
        }
        protected void SendLogInfoMessage(string message)
        {
            LogInfoMessageAvailable.Invoke(this, message);
        }
        protected void SendLogWarningMessage(string message)
        {
            LogWarningMessageAvailable.Invoke(this, message);
        }
        protected void SendLogErrorMessage(string message)
        {
            LogErrorMessageAvailable.Invoke(this, message);
        }
        protected void SendLogDebugMessage(string message)
        {
            LogDebugMessageAvailable.Invoke(this, message);
        }
        protected void SendStatisticsRecord(string key, params object[] arguments)
        {
            // The handler is copied to a local, so an unsubscribe on another thread cannot null it
            // between the check and the call. Unlike the other senders, this one does nothing when
            // there is no subscriber.
            System.EventHandler<StatisticsRecordEventArgs> handler = StatisticsRecordAvailable;
            if (handler != null)
            {
                handler.Invoke(this, new StatisticsRecordEventArgs(key, arguments));
            }
        }
        protected TobiiServicePlugin()
        {
        }
    }
    public enum CustomCommands
    {
        MoonshotRestartTracker = 128,
    }
    public interface ITobiiServiceMessage
    {
        MessageType MessageType { get; }
        object MessageBody { get; }
    }
    public interface ITobiiServicePlugin
    {
        string Name { get; }
        event System.EventHandler<ITobiiServiceMessage> MessageAvailable;
        event System.EventHandler<string> LogInfoMessageAvailable;
        event System.EventHandler<string> LogWarningMessageAvailable;
        event System.EventHandler<string> LogErrorMessageAvailable;
        event System.EventHandler<string> LogDebugMessageAvailable;
        event System.EventHandler<StatisticsRecordEventArgs> StatisticsRecordAvailable;
        void Init(System.IntPtr serviceHandle);
        void StartAsync();
        void Stop();
        void ReceiveMessage(ITobiiServiceMessage serviceMessage);
    }
    public enum MessageType
    {
        ScmControlEvent = 0,
        UpdateCompleted = 1,
        CloseControllerPlugin = 2,
        LaunchApplicationRequest = 3,
        ServiceStarting = 4,
        ServiceStopping = 5,
        /// <summary>
        /// The SCM-control message under the name the plug-ins use; its body is a ScmControlMessageBody.
        /// </summary>
        ScmControl = ScmControlEvent,
        /// <summary>
        /// The system is shutting down (SCM shutdown notification).
        /// </summary>
        ShutDown = 6,
    }
    public struct ScmControlMessageBody
    {
        public int Control;
        public int EventType;
        public System.IntPtr EventData;
    }
    public struct StringBody
    {
        public string String;
    }
}
