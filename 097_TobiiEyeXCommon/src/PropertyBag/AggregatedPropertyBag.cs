/*
 * Combines several property bags into one view that answers lookups, enumeration and change events
 * as if it were a single bag. Its own MutablePropertyBag sits at index 0 of the list, so it is
 * searched first and receives every CreateProperty call. Later bags are searched in the order they
 * were added, and the first bag holding a name wins. Change events from observable inner bags are
 * re-raised with this bag as sender, and disposal unhooks every inner bag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.PropertyBag
{
    public class AggregatedPropertyBag : DisposableObservableBase, IMutablePropertyBag, IObservablePropertyBag, IEnumerable<KeyValuePair<string, object>>
    {
        /// <summary>
        /// List order is lookup priority, and index 0 is always the internal mutable bag added by
        /// the constructor.
        /// </summary>
        private readonly List<IPropertyBag> _propertyBags = new List<IPropertyBag>();

        public AggregatedPropertyBag(IEnumerable<IPropertyBag> propertyBags)
        {
            // Must be added before the given bags, because CreateProperty casts _propertyBags[0]
            // to IMutablePropertyBag and properties created there then shadow same-named ones
            // further down.
            AddPropertyBag(new MutablePropertyBag());
            foreach (var propertyBag in propertyBags)
            {
                AddPropertyBag(propertyBag);
            }
        }

        public AggregatedPropertyBag(params IPropertyBag[] propertyBags)
            : this((IEnumerable<IPropertyBag>) propertyBags)
        {
        }

        #region IMutablePropertyBag Members

        public IEnumerable<string> PropertyNames
        {
            get
            {
                // Names are merged across bags, duplicates dropped and the rest sorted; for
                // example, bags with {b, a} and {a, c} give a, b, c.
                return _propertyBags
                    .SelectMany(p => p.PropertyNames)
                    .Distinct()
                    .OrderBy(n => n);
            }
        }

        public bool TryGetProperty(string name, out IProperty property)
        {
            // Stops at the first bag that has the name, so an earlier bag hides a later property
            // of the same name.
            foreach (var propertyBag in _propertyBags)
            {
                if (propertyBag.TryGetProperty(name, out property))
                {
                    return true;
                }
            }

            property = null;
            return false;
        }

        public void NotifyChange(string propertyName)
        {
            IProperty p;
            // When no bag has the name, p stays null and the null-conditional call below does
            // nothing.
            TryGetProperty(propertyName, out p);
            p?.As<IObservableProperty>(op => op.NotifyChanged());
        }

        public IProperty[] GetProperties()
        {
            var propertyName2Property = new Dictionary<string, IProperty>();
            // Walks bags in priority order, so the dictionary keeps the same winner that
            // TryGetProperty would return.
            foreach (var propertyBag in _propertyBags)
            {
                foreach (var property in propertyBag.GetProperties())
                {
                    //Properties from bags added earlier take precedence (first in wins)
                    if (!propertyName2Property.ContainsKey(property.Name))
                    {
                        propertyName2Property.Add(property.Name, property);
                    }
                }
            }

            return propertyName2Property.Values.ToArray();
        }

        #endregion

        public void AddPropertyBag(IPropertyBag propertyBag)
        {
            _propertyBags.Add(propertyBag);
            // The handler is hooked through As<IObservablePropertyBag>, so changes in the bag
            // re-raise PropertyChanged here; a bag added later ranks below all earlier ones.
            propertyBag.As<IObservablePropertyBag>(pb => pb.PropertyChanged += PropertyBagOnPropertyChanged);
        }

        private void RemovePropertyBag(IPropertyBag propertyBag)
        {
            propertyBag.As<IObservablePropertyBag>(pb => pb.PropertyChanged -= PropertyBagOnPropertyChanged);
            _propertyBags.Remove(propertyBag);
        }

        #region IObservablePropertyBag Members

        public event EventHandler<PropertyBagPropertyChangedEventArgs> PropertyChanged;

        #endregion

        #region IPropertyBag Members

        public IProperty CreateProperty(string name, Type valueType, object[] attributes = null)
        {
            var mutablePropertyBag = (IMutablePropertyBag) _propertyBags[0];
            return mutablePropertyBag.CreateProperty(name, valueType, attributes);
        }

        #endregion

        protected virtual void OnPropertyChanged(IProperty property)
        {
            PropertyChanged.Raise(this, new PropertyBagPropertyChangedEventArgs(property));
        }

        protected override void DisposeManagedResources()
        {
            // Iterates over a copy, because RemovePropertyBag removes from _propertyBags inside
            // the loop.
            foreach (var propertyBag in _propertyBags.ToArray())
            {
                RemovePropertyBag(propertyBag);
            }

            base.DisposeManagedResources();
        }

        /// <summary>
        ///     Will propagate the events from the underlying property bags.
        /// </summary>
        private void PropertyBagOnPropertyChanged(object sender, PropertyBagPropertyChangedEventArgs e)
        {
            // Only the property is passed on, so listeners see this bag as sender rather than the
            // inner bag.
            OnPropertyChanged(e.Property);
        }


        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // Uses the merged, deduplicated properties, so each name appears once with the value
            // from its highest-priority bag.
            return GetProperties().Select(property => new KeyValuePair<string, object>(property.Name, property.Value))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
