/*
 * Wraps the finger samples of one touchpad report together with the pad's contact count. It
 * precomputes whether any finger is down, moving, in motion, dragging or has a non-zero delta. The
 * flags are evaluated once in the constructor, so they describe the array as it was at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;

using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class FingerGroup
    {
        private readonly FingerData[] _fingerDatas;
        private readonly FingersDownState _touchpadFingerContacts;

        public FingerGroup(FingerData[] fingerDatas, FingersDownState touchpadFingerContacts)
        {
            _fingerDatas = fingerDatas;
            _touchpadFingerContacts = touchpadFingerContacts;

            FingerCount = _fingerDatas.Length;
            // Based on the pad's contact count, not on the number of samples, so FingersDownCount
            // and FingerCount can differ.
            AnyFingerDown = _touchpadFingerContacts.DownCount > 0;
            AnyFingerIsMoving = _fingerDatas.Any(f => f.FingerState.Moving);
            AnyFingerHasMotion = _fingerDatas.Any(f => f.FingerState.Motion);
            AnyFingerHasNonZeroDelta = _fingerDatas.Any(f => f.Delta != Vector2.Zero);
            AnyFingerIsDragging = _fingerDatas.Any(f => f.FingerState.Drag);
        }

        public FingerGroup(FingerData fingerData, FingersDownState touchpadFingerContacts)
            : this(new[] { fingerData }, touchpadFingerContacts)
        {

        }

        /// <summary>
        /// The index wraps by the sample count: with two fingers, index 2 returns finger 0 and
        /// index 3 returns finger 1.
        /// </summary>
        public FingerData this[int index] { get { return _fingerDatas[index % _fingerDatas.Length]; } }

        public IEnumerable<FingerData> Fingers { get { return _fingerDatas; } }

        /// <summary>
        /// Returns default(FingerData), whose IsValid is false, when the array is empty.
        /// </summary>
        public FingerData FirstFinger { get { return _fingerDatas.FirstOrDefault(); } }

        public int FingerCount { get; private set; }

        public int FingersDownCount { get { return _touchpadFingerContacts.DownCount; } }

        public bool AnyFingerIsMoving { get; private set; }

        public bool AnyFingerHasMotion { get; private set; }

        public bool AnyFingerDown { get; private set; }

        public bool AnyFingerHasNonZeroDelta { get; private set; }

        public bool AnyFingerIsDragging { get; private set; }

        private static bool HasPalmOnPadFlagSet(int b)
        {
            return (b & 3) == 3;
        }
    }
}
