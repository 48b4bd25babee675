/*
 * Turns a stream of Synaptics finger and button snapshots into tap and button events, and forwards
 * finger movement together with the device aspect ratio. A tap chain runs while snapshots keep the
 * Tap flag set and records which tap kinds were seen. The first snapshot without Tap ends the
 * chain and raises at most one event, preferring three-finger over two-finger over a plain tap.
 * AnyButtonPressed fires on every snapshot that has a button down, not only when a press begins.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchpadEvents : ITouchpadEvents
    {
        /// <summary>
        /// True while a tap chain is open; the three flags below collect what the chain has seen
        /// and are cleared when it closes.
        /// </summary>
        private bool _hasHandledTap = false;
        private bool _tapped = false;
        private bool _twoFingerTapped = false;
        private bool _threeFingerTapped = false;

        public event EventHandler AnyButtonPressed;

        public event EventHandler Tapped;

        public event EventHandler TwoFingerTapped;

        public event EventHandler ThreeFingerTapped;

        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "Ruled by DataIlluminationEventHandler")]
        public event EventHandler<TouchpadMoveEventArgs> Moved;

        /// <summary>
        /// Read at each RaiseMovedEvent call, so a change applies from the next move on; it is 0
        /// until set.
        /// </summary>
        public double DeviceAspectRatio { get; set; }

        public void UpdateFingerAndButton(SynapticsFingerState fs, SynapticsButtonState buttonState)
        {
            if (fs.Tap)
            {
                if (!_hasHandledTap)
                {
                    // A new detection chain started...
                    _hasHandledTap = true;
                }

                if (fs.Tap && !_tapped)
                {
                    _tapped = true;
                }

                if (fs.TwoFingerTap && !_twoFingerTapped)
                {
                    _twoFingerTapped = true;
                }

                if (fs.ThreeFingerTap && !_threeFingerTapped)
                {
                    _threeFingerTapped = true;
                }
            }
            else
            {
                // For example, a snapshot with Tap, then one with Tap and TwoFingerTap, then one
                // with no Tap raise TwoFingerTapped once and no Tapped.
                if (_hasHandledTap)
                {
                    // Our chain ended, so raise the tap event
                    _hasHandledTap = false;

                    if (_threeFingerTapped)
                    {
                        ThreeFingerTapped?.Invoke(this, null);
                    }
                    else if (_twoFingerTapped)
                    {
                        TwoFingerTapped?.Invoke(this, null);
                    }
                    else if (_tapped)
                    {
                        Tapped?.Invoke(this, null);
                    }

                    _tapped = false;
                    _twoFingerTapped = false;
                    _threeFingerTapped = false;
                }
            }

            if (buttonState.IsAnyButtonPressed)
            {
                AnyButtonPressed?.Invoke(this, null);
            }
        }

        public void RaiseMovedEvent(FingerGroup fingers)
        {
            Moved?.Invoke(this, new TouchpadMoveEventArgs(fingers, DeviceAspectRatio));
        }
    }
}
