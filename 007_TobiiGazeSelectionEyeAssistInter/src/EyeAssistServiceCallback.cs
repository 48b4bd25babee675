using System;
using System.ServiceModel;
using ZalreRia.EyeAssist.Client.InteractionFrameworkClient;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Client.Threading;
using ZalreRia.SharedComponents.Extensions;
using ZalreRia.SharedComponents.Logging;

namespace Tobii.GazeSelection.EyeAssistInteraction
{
    /// <summary>
    /// WCF callback contract whose one-way receivers each hand the event to
    /// ErrorNotifyingTaskFactory and return, so listeners run off the WCF thread and a slow or
    /// failing handler does not block the service.
    /// </summary>
    [ServiceContract]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class EyeAssistServiceCallback :
        SettingsCallback,
        IEyeAssistInputEvents,
        ISecureDesktopEvents
    {
        #region Event Handlers for sub-processes to hook onto

        /// <summary>
        /// Raised when the active interaction client changes.
        /// </summary>
        public event EventHandler<ActiveInteractionClientChangedEventArgs> ActiveInteractionClientChanged;

        /// <summary>
        /// Raised when the mouse is moved.
        /// </summary>
        public event EventHandler<MouseClientEventArgs> MouseMoved;

        /// <summary>
        /// Raised when the mouse is clicked.
        /// </summary>
        public event EventHandler<MouseClientEventArgs> MouseClicked;

        /// <summary>
        /// The status of the Mouse Override settings has been changed.
        /// </summary>
        public event EventHandler<MouseMovementClientEventArgs> MouseOverrideActiveChanged;

        /// <summary>
        /// The status of the Keyboard Override setting has been changed.
        /// Invoked by EyeAssist.
        /// </summary>
        public event EventHandler<KeyboardTypingClientEventArgs> KeyboardOverrideActiveChanged;

        /// <summary>
        /// A key on the Keyboard has been pressed.
        /// </summary>
        public event EventHandler<KeyboardClientEventArgs> KeyboardKeyPressed;

        /// <summary>
        /// The pause status has been changed.
        /// </summary>
        public event EventHandler<PausedStatusEventArgs> PauseStatusChanged;

        /// <summary>
        /// Occurs when the secure desktop has been changed.
        /// </summary>
        public event EventHandler<SecureDesktopChangedEventArgs> SecureDesktopChanged;

        #endregion

        /// <summary>
        /// Each instance adds its own logging handler to the shared factory instance, so creating
        /// several callbacks logs the same error once per callback.
        /// </summary>
        public EyeAssistServiceCallback()
        {
            // Handler exceptions are thrown on task threads, never back into WCF, so this log
            // entry is where they show up.
            ErrorNotifyingTaskFactory.Instance.Error += (task, error) =>
            {
                Log.Error("Exception in service callback method.", error.Exception);
            };
        }
        #region Receivers

        /// <summary>
        /// What is this interaction client - EyeAssist or Gaze Selection?
        /// </summary>
        /// <param name="args"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyActiveInteractionClientChanged(ActiveInteractionClientChangedEventArgs args)
        {
            // One task raises all three events in order, so listeners see the client change before
            // the override states that go with it.
            ErrorNotifyingTaskFactory.Instance.Start(
                () =>
                {
                    // Raised whether the client became active or inactive; the override events
                    // below follow only on activation.
                    ActiveInteractionClientChanged.Raise(this, args);

                    // On activation the current override states are pushed again, so listeners
                    // need no separate override notification to get in sync.
                    if (args.IsActive)
                    {
                        MouseOverrideActiveChanged.Raise(this, new MouseMovementClientEventArgs(args.IsMouseOverride));
                        KeyboardOverrideActiveChanged.Raise(this,
                            new KeyboardTypingClientEventArgs(args.IsKeyboardTyping));
                    }
                });
        }

        /// <summary>
        /// Mouse Moved.
        /// </summary>
        /// <param name="mouseArgs"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyMouseMoved(MouseClientEventArgs mouseArgs)
        {
            // Mouse events are queued as separate tasks, so consecutive moves and clicks are not
            // guaranteed to reach listeners in arrival order.
            ErrorNotifyingTaskFactory.Instance.Start( () => MouseMoved.Raise(this, mouseArgs));
        }

        /// <summary>
        /// Mouse Clicked.
        /// </summary>
        /// <param name="mouseArgs"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyMouseClicked(MouseClientEventArgs mouseArgs)
        {
            ErrorNotifyingTaskFactory.Instance.Start( () => MouseClicked.Raise(this, mouseArgs));
        }

        /// <summary>
        /// The Mouse Override Setting has been changed.
        /// </summary>
        /// <param name="mouseArgs"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyMouseOverrideActiveChanged(MouseMovementClientEventArgs mouseArgs)
        {
            ErrorNotifyingTaskFactory.Instance.Start( () => MouseOverrideActiveChanged.Raise(this, mouseArgs));
        }

        /// <summary>
        /// The Keyboard Override Setting has been changed.
        /// </summary>
        /// <param name="keyboardArgs"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyKeyboardOverrideActiveChanged(KeyboardTypingClientEventArgs keyboardArgs)
        {
            ErrorNotifyingTaskFactory.Instance.Start( () => KeyboardOverrideActiveChanged.Raise(this, keyboardArgs));
        }

        /// <summary>
        /// A key on the Keyboard has been pressed.
        /// </summary>
        /// <param name="keyboardArgs"></param>
        [OperationContract(IsOneWay = true)]
        public override void NotifyKeyboardKeyPressed(KeyboardClientEventArgs keyboardArgs)
        {
            ErrorNotifyingTaskFactory.Instance.Start( () => KeyboardKeyPressed.Raise(this, keyboardArgs));
        }

        /// <summary>
        /// Pause of all EyeAssist task bars.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        public override void Pause()
        {
            // Pause carries no override state; Resume below supplies both flags so listeners can
            // restore them.
            ErrorNotifyingTaskFactory.Instance.Start(
                () => PauseStatusChanged.Raise(this, new PausedStatusEventArgs(true)));
        }

        /// <summary>
        /// Resume of all EyeAssist task bars.
        /// </summary>
        /// <param name="isMouseOverride"></param>
        /// <param name="isKeyboardTyping"></param>
        [OperationContract(IsOneWay = true)]
        public override void Resume(bool isMouseOverride, bool isKeyboardTyping)
        {
            // The flags sent with Resume are the override states listeners should apply after the
            // pause ends.
            ErrorNotifyingTaskFactory.Instance.Start(
                () =>
                    PauseStatusChanged.Raise(this,
                        new PausedStatusEventArgs(false, isMouseOverride, isKeyboardTyping)));
        }

        /// <summary>
        /// Occurs when the secure desktop is changed.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        public override void NotifySecureDesktopActiveChanged(SecureDesktopChangedEventArgs secureDesktopArgs)
        {
            // Arguments are passed through unchanged.
            ErrorNotifyingTaskFactory.Instance.Start(
                () => SecureDesktopChanged.Raise(this, secureDesktopArgs));
        }

        #endregion
    }
}
