/*
 * Installs a low-level mouse hook only while the acquisition profile reports that some mouse
 * button is acquired, and adds or removes it as that flag changes. For each hook callback, mouse
 * moves get a result of 0 at once. Other messages go through the transform, and the result is set
 * to 1 when the resulting button or wheel event is acquired in the profile. Otherwise it stays -1,
 * and any exception is handed to OnError.
 */
using Tobii.Tech.NETCommon.Hooks;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    public class MouseAcquireManager : LowLevelHookDevice<Win32MouseHookStruct>
    {

        private readonly Win32MouseHookTransform _transform;
        /// <summary>
        /// Records whether Register has been called, so that Register and Unregister are called
        /// only when the acquired state actually flips, never twice in a row.
        /// </summary>
        private bool _isRegistered;

        public MouseAcquireManager(IDispatcherWorkerThread dispatcherWorkerThread, IKeyboardStateReader keyboardStateReader,IInputAcquisitionProfile acquisitionProfile)
            : 
                base(dispatcherWorkerThread, Win32HookType.MouseLowLevel, acquisitionProfile, "Mouse acquire Worker Thread", false)
        {
            AcquisitionProfile.AnyMouseButtonAcquiredChanged += OnAnyMouseButtonAcquiredChanged;
            _transform = new Win32MouseHookTransform(keyboardStateReader);

            // The change event only reports later changes, so a profile that already has a mouse
            // button acquired is registered here at construction.
            if (!_isRegistered && AcquisitionProfile.AnyMouseButtonAcquired)
            {
                _isRegistered = true;
                Register();
            }
        }

        private void OnAnyMouseButtonAcquiredChanged(object sender, System.EventArgs e)
        {
            if (!_isRegistered && AcquisitionProfile.AnyMouseButtonAcquired)
            {
                _isRegistered = true;
                Register();
            }
            else if (_isRegistered && !AcquisitionProfile.AnyMouseButtonAcquired)
            {
                _isRegistered = false;
                Unregister();
            }               
        }

        public override void OnDataReceived(int message, Win32MouseHookStruct data, out int callbackLresult)
        {
            // Mouse moves get 0 without touching the transform or the profile.
            if (message == 0x0200) // WM_MOUSEMOVE
            {
                callbackLresult = 0;
                return;
            }

            // -1 is the fallback for a null transform result, for events not acquired, and for any
            // exception caught below.
            callbackLresult = -1;

            try
            {
                var args = _transform.Transform(message, data);

                if (args == null)
                {
                    return;
                }

                switch (args.Event)
                {
                    case MouseHookEvent.NotSupported:
                        // This is caught below and passed to OnError, leaving the result at -1.
                        throw new System.NotSupportedException("Invalid mouse event received from Win32 hook");

                    case MouseHookEvent.Down:
                    case MouseHookEvent.Up:
                        if (AcquisitionProfile.IsButtonAcquired(KeyData.CreateFrom(args)))
                        {
                            callbackLresult = 1;
                        }
                        break;

                    case MouseHookEvent.Wheel:
                        // Wheel events are checked against vertical scroll acquisition only.
                        if (CheckAcquisitionStatus(ScrollDirection.Vertical))
                        {
                            callbackLresult = 1;
                        }
                        break;
                }
            }
            catch (System.Exception ex)
            {
                OnError(ex);
            }
        }

        /// <summary>
        /// Maps a scroll direction to its profile flag; any other direction value gives false.
        /// </summary>
        private bool CheckAcquisitionStatus(ScrollDirection mouseWheelDirection)
        {
            switch (mouseWheelDirection)
            {
                case ScrollDirection.Vertical:
                    return AcquisitionProfile.IsMouseVerticalScrollAcquired;

                case ScrollDirection.Horizontal:
                    return AcquisitionProfile.IsMouseHorizontalScrollAcquired;
            }

            return false;
        }
    }
}
