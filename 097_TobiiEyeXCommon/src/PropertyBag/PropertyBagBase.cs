using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Common.PropertyBag.Debug;

namespace Tobii.EyeX.Common.PropertyBag
{
	/// <summary>
	/// Provides a base implementation for an <see cref="IPropertyBag" />.
	/// </summary>
	/// <remarks>
	/// This class uses a cached set of <see cref="IProperty"/> instances to efficiently
	/// expose properties.  The invariants of the caching mechanism is documented on
	/// the <see cref="PropertyBagBase.GetProperties"/> method.
	/// </remarks>
	[DebuggerTypeProxy(typeof(PropertyBagDebuggerTypeProxy))]
	public abstract class PropertyBagBase : ObservableBase, IPropertyBag, IEnumerable<KeyValuePair<string, object>>
	{
		/// <summary>
		/// One shared empty array, so a bag built with no properties allocates no cache.
		/// </summary>
		private static readonly IProperty[] _emptyPropertyList = new IProperty[0];

		#region Properties

		private readonly Dictionary<string, IProperty> _properties;
		/// <summary>
		/// A new array replaces this field on every change, so a caller holding an older array
		/// keeps a stable snapshot.
		/// </summary>
		private IProperty[] _cachedProperties = _emptyPropertyList;

		/// <summary>
		/// The lock that is used to synchronize the property list between threads.
		/// </summary>
		protected object PropertiesLock { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="T:PropertyBagBase" /> class.
		/// </summary>
		/// <param name="properties">The list of properties to initialize the bag with.</param>
		protected PropertyBagBase(IEnumerable<IProperty> properties = null)
		{
			PropertiesLock = new object();

			_properties = new Dictionary<string, IProperty>();

			// When null is given, the cache keeps the shared empty array.
			if (properties != null)
			{
				foreach (var property in properties)
				{
					AddPropertyInternal(property);
				}

				CacheProperties();
			}
		}

		#endregion

		/// <inheritdoc />
		public virtual IEnumerable<string> PropertyNames
		{
			get
			{
				lock (PropertiesLock)
				{
					// The lock only guards reading the field; the names are produced later, from
					// whichever array was cached at that moment.
					return _cachedProperties.Select(property => property.Name);
				}
			}
		}

		/// <inheritdoc />
		public virtual bool TryGetProperty(string name, out IProperty property)
		{
			lock (PropertiesLock)
			{
				return _properties.TryGetValue(name, out property);
			}
		}

		/// <summary>
		/// Expose properties for methods that already hold the lock, with
		/// not use of locking in the implementation.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <param name="property">Output parameter for the property making up the result.</param>
		/// <returns>True if found, false otherwise.</returns>
		protected bool TryGetPropertyInternal(string name, out IProperty property)
		{
			// Callers must already hold PropertiesLock.
			return _properties.TryGetValue(name, out property);
		}

		/// <summary>
		/// Returns a cached collection of <see cref="IProperty" />.
		/// </summary>
		/// <returns>The properties in the bag.</returns>
		/// <remarks>
		/// <para>The collection is replaced atomically whenever the contents of the bag change.</para>
		/// </remarks>
		public virtual IProperty[] GetProperties()
		{
			// Read without the lock, which works because the field is only ever swapped for a
			// whole new array.
			return _cachedProperties;
		}

		/// <summary>
		/// Adds a property to the bag.
		/// </summary>
		/// <param name="property">The property to add.</param>
		protected void AddProperty(IProperty property)
		{
			// The dictionary throws on a duplicate name, before the cache is touched.
			_properties.Add(property.Name, property);
			CacheProperties();
		}

		/// <summary>
		/// Adds a property to the bag without updating the cache. This 
		/// needs to be done as a separate. This allows for making sure that caching only happens once
		/// even when multiple properties are added.
		/// </summary>
		/// <param name="property">The property to add.</param>
		protected void AddPropertyInternal(IProperty property)
		{
			_properties.Add(property.Name, property);
		}

		/// <summary>
		/// Updates the cached property list based on the current contents of the property bag.
		/// </summary>
		protected void CacheProperties()
		{
			_cachedProperties = _properties.Values.ToArray();
		}

		/// <summary>
		/// Removes a property from the collection.
		/// </summary>
		/// <param name="property">The property to remove.</param>
		protected void RemoveProperty(IProperty property)
		{
			// The removal goes by name, so any property that has the same name is removed.
			_properties.Remove(property.Name);
			CacheProperties();
		}

		/// <inheritdoc />
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			var bagValues = GetProperties().Select(property => new KeyValuePair<string, object>(property.Name, property.Value));
			return bagValues.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Notification of PropertyBag being changed or rebuilt.
	/// </summary>
	public class PropertyBagPropertyChangedEventArgs : System.EventArgs
	{
		[DebuggerStepThrough]
		public PropertyBagPropertyChangedEventArgs(IProperty property)
		{
			Property = property;
		}

		public IProperty Property { get; private set; }
	}
}
