/*
 * Holds a serialisable list of virtual keys and reports whether it contains mouse buttons,
 * keyboard keys or both, using its own set of five mouse buttons. Static lists offer every
 * VirtualKey value, the digit keys and the letter keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    [DataContract(Namespace = "Tobii", Name = "CompositeVirtualKey")]
    public class CompositeVirtualKey
    {
        [DataMember(Name = "Keys")]
        public List<VirtualKey> Keys { get; private set; }

        /// <summary>
        /// An empty Keys list makes both this and ContainsKeyboardKeys false.
        /// </summary>
        public bool ContainsMouseKeys => Keys.Any(IsMouseButton);
        public bool ContainsKeyboardKeys => Keys.Any(k => !IsMouseButton(k));

        /// <summary>
        /// Each of these returns the same shared list on every call, so a change made by one caller
        /// is seen by all.
        /// </summary>
        public static List<VirtualKey> AllKeys => AllKeysInternal;
        public static List<VirtualKey> AllNumericKeys => AllNumericKeysInternal;
        public static List<VirtualKey> AllAlphabeticKeys => AllAlphabeticKeysInternal;

        /// <summary>
        /// Built from Enum.GetValues, so it holds every value the VirtualKey enum defines.
        /// </summary>
        private static readonly List<VirtualKey> AllKeysInternal = new List<VirtualKey>((VirtualKey[])System.Enum.GetValues(typeof(VirtualKey)));

        private static readonly List<VirtualKey> AllNumericKeysInternal = new List<VirtualKey>() {
            VirtualKey.D0, VirtualKey.D1, VirtualKey.D2, VirtualKey.D3, VirtualKey.D4, VirtualKey.D5, VirtualKey.D6, VirtualKey.D7, VirtualKey.D8, VirtualKey.D9
        };

        private static readonly List<VirtualKey> AllAlphabeticKeysInternal = new List<VirtualKey>() {
            VirtualKey.A, VirtualKey.B, VirtualKey.C, VirtualKey.D, VirtualKey.E, VirtualKey.F, VirtualKey.G, VirtualKey.H, VirtualKey.I, VirtualKey.J,
            VirtualKey.K, VirtualKey.L, VirtualKey.M, VirtualKey.N, VirtualKey.O, VirtualKey.P, VirtualKey.Q, VirtualKey.R, VirtualKey.S, VirtualKey.T,
            VirtualKey.U, VirtualKey.V, VirtualKey.W, VirtualKey.X, VirtualKey.Y, VirtualKey.Z
        };

        public CompositeVirtualKey()
            : this(new List<VirtualKey>())
        {
        }

        public CompositeVirtualKey(VirtualKey key)
            : this(new List<VirtualKey>() { key })
        {
        }

        /// <summary>
        /// Copies the keys into a new list, so later changes to the caller's collection do not
        /// reach Keys.
        /// </summary>
        public CompositeVirtualKey(IEnumerable<VirtualKey> initialKeys)
        {
            Keys = new List<VirtualKey>();
            Keys.AddRange(initialKeys);
        }

        /// <summary>
        /// Only these five buttons count as mouse keys; every other value counts as a keyboard key.
        /// </summary>
        private static bool IsMouseButton(VirtualKey keyToAdd)
        {
            return (keyToAdd == VirtualKey.LeftMouseButton ||
                   keyToAdd == VirtualKey.RightMouseButton ||
                   keyToAdd == VirtualKey.MiddleMouseButton ||
                   keyToAdd == VirtualKey.XButton1 ||
                   keyToAdd == VirtualKey.XButton2);
        }
    }
}
