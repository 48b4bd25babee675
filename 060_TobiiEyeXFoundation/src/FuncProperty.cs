using System;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Provides interaction object property interop.
    /// </summary>
    /// <typeparam name="T1">The object type</typeparam>
    /// <typeparam name="T2">The property type</typeparam>
    public class FuncProperty<T1, T2>
      : IFuncProperty<T1>, IProperty
    {
        readonly Func<T1, T2> _getValue;
        readonly Action<T1, T2> _setValue;

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        public Type ValueType { get { return _valueType; } }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        public object[] Attributes { get { return _attributes; } }

        /// <summary>
        /// Gets the property collection.
        /// </summary>
        /// <value>The property collection.</value>
        public PropertyCollection<T1> PropertyCollection { get; set; }

        /// <summary>
        /// Constructor for the FuncProperty class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="getValue">Method to get the value.</param>
        /// <param name="setValue">Method to set the value.</param>
        public FuncProperty(string name, Func<T1, T2> getValue, Action<T1, T2> setValue)
        {
            _getValue = getValue;
            _setValue = setValue;

            Name = name;
        }

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public object Value
        {
            get
            {
                // The value is always read from the object held by the collection, so
                // PropertyCollection must be set before use.
                return _getValue(PropertyCollection.InteractionObject);
            }
            set
            {
                // The cast throws InvalidCastException if the value is not a T2; for a value-type
                // T2, null also throws.
                _setValue(PropertyCollection.InteractionObject, (T2)value);
            }
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The type and attributes are static, so they are shared by every property with the same
        /// type arguments.
        /// </summary>
        private static readonly Type _valueType = typeof(T2); // cache the type to avoid unnecessary calls
        /// <summary>
        /// Every property gets an empty attribute array, and that array is shared by all instances.
        /// </summary>
        private static readonly object[] _attributes = new object[0]; // cache the array to avoid unnecessary allocations

    }

    /// <summary> Used internally for accessing an interaction object 
    /// through a function property. </summary>
    /// <typeparam name="T">Type of the object.</typeparam>
    public class PropertyCollection<T>
    {
        /// <summary>Gets the properties.</summary>
        /// <value>The properties.</value>
        public System.Collections.Generic.Dictionary<string, IProperty> Properties { get; set; }

        /// <summary>Gets the interaction object.</summary>
        /// <value>The  interaction object.</value>
        public T InteractionObject { get; set; }

        /// <summary>Initializes the <see cref="PropertyCollection{T}"/> class.</summary>
        public PropertyCollection() { }
    }

    /// <summary>
    /// Simple memory pool.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    public class MemoryPool<T>
    {
        private readonly System.Func<T> _createObject;
        private readonly System.Collections.Concurrent.ConcurrentBag<T> _objects = new System.Collections.Concurrent.ConcurrentBag<T>();

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static MemoryPool<T> Instance { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryPool{T}"/> class.
        /// </summary>
        /// <param name="createObject">The constructor method for new objects.</param>
        public MemoryPool(System.Func<T> createObject)
        {
            _createObject = createObject;
        }

        /// <summary>
        /// Acquires a new object.
        /// </summary>
        /// <returns>The new object.</returns>
        public T AcquireObject()
        {
            T result;
            // When the bag is empty, a new object is added and the take is retried until it
            // succeeds. Another thread may take the new object first, so more than one can be
            // created.
            while (!_objects.TryTake(out result))
            {
                _objects.Add(_createObject());
            }
            return result;
        }

        /// <summary>
        /// Releases an object.
        /// </summary>
        /// <param name="obj">The object to return.</param>
        public void ReleaseObject(T obj)
        {
            // Released objects are not reset or checked, so releasing the same object twice puts
            // it in the pool twice.
            _objects.Add(obj);
        }

    }
}
