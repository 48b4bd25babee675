/*
 * A shortcut made of an ordered list of keyboard keys. Equality needs the same Id and the same
 * keys in the same positions, so a list holding Ctrl then C differs from one holding C then Ctrl.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ZalreRia.SharedComponents.Shortcuts.Key
{
    public class KeyShortcut : Shortcut
    {
        public KeyShortcut()
        {
        }

        public KeyShortcut(IList<System.Windows.Input.Key> keys)
        {
            Keys = keys;
        }

        public IList<System.Windows.Input.Key> Keys { get; set; }

        public static bool operator ==(KeyShortcut left, KeyShortcut right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(KeyShortcut left, KeyShortcut right)
        {
            return !Equals(left, right);
        }

        public override bool Equals(IShortcut other)
        {
            var otherKeyShortcut = other as KeyShortcut;
            if (otherKeyShortcut == null)
            {
                return false;
            }

            if (Id != otherKeyShortcut.Id)
            {
                return false;
            }

            // Two null key lists count as equal, and one null list makes the shortcuts differ.
            // Past the next check both lists are non-null, so Count and indexing can't throw.
            if (Keys == null && otherKeyShortcut.Keys == null)
            {
                return true;
            }

            if ((Keys != null && otherKeyShortcut.Keys == null) || (Keys == null && otherKeyShortcut.Keys != null))
            {
                return false;
            }

            if (Keys.Count != otherKeyShortcut.Keys.Count)
            {
                return false;
            }

            return !Keys.Where((key, i) => key != otherKeyShortcut.Keys[i]).Any();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((IShortcut)obj);
        }

        public override int GetHashCode()
        {
            // Folds the keys as hash * 31 + keyHash, starting from 0. For keys with hashes a and b
            // this gives 31a + b, so key order changes the result. Unchecked lets long lists wrap
            // instead of overflowing.
            return Id.GetHashCode() + (Keys != null ? Keys.Aggregate(0, (hash, key) => unchecked(hash * 31 + key.GetHashCode())) : 0);
        }
    }
}
