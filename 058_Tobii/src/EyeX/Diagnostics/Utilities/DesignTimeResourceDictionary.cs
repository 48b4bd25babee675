using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows;

namespace Tobii.EyeX.Diagnostics.Utilities
{
    /// <summary>
    /// Automatically discards all merged dictionaries.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Have to inherit from ResourceDictionary in order to add child dictionaries")]
    public class DesignTimeResourceDictionary : ResourceDictionary
    {
        // This collection is used to replace the internal ObservableCollection
        // of merged dictionaries.  Items inserted into it are ignored and
        // not merged into the parent dictionary.
        private readonly ObservableCollection<ResourceDictionary> _noopMergedDictionaries = new NoopObservableCollection<ResourceDictionary>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignTimeResourceDictionary"/> class.
        /// </summary>
        public DesignTimeResourceDictionary()
        {
            // Set the underlying merged dictionaries of a resource dictionary to an
            // observable collection that will silently eat all the attempts to add
            // items to the collection.
            var mergedDictionariesFieldInfo = typeof(ResourceDictionary).GetField("_mergedDictionaries", BindingFlags.NonPublic | BindingFlags.Instance);
            // The field is looked up by name through reflection. If ResourceDictionary has no such
            // field, the replacement is skipped and merged dictionaries load normally.
            if (mergedDictionariesFieldInfo != null)
            {
                // After this, anything added to MergedDictionaries, including entries from XAML,
                // is discarded. Resources defined directly in this dictionary are unaffected.
                mergedDictionariesFieldInfo.SetValue(this, _noopMergedDictionaries);
            }
        }

        /// <summary>
        /// An implementation of <see cref="ObservableCollection{T}"/> that simply ignores
        /// attempts to insert new items into the collection.  The items are neither added
        /// nor merged with the destination collection.  This is meant to be used
        /// as a replacement to an existing instance.
        /// </summary>
        /// <typeparam name="T">Collection item type.</typeparam>
        [SuppressMessage("Microsoft.Design", "CA1501:AvoidExcessiveInheritance", Justification = "Collections are custom, and defined as such")]
        private class NoopObservableCollection<T> : ObservableCollection<T>
        {
            /// <summary>
            /// Ignores attempts to insert items into the collection.
            /// </summary>
            /// <param name="index">This parameter is ignored.</param>
            /// <param name="item">This parameter is ignored.</param>
            protected override void InsertItem(int index, T item)
            {
                // Do nothing
            }
        }
    }
}
