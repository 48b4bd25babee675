using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using OIPropertyBag = Tobii.EyeX.Common.PropertyBag.IPropertyBag;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Factory class for <see cref="OIPropertyBag" /> object instances
    /// </summary>
    /// <typeparam name="TInteractionObject">The type of the interaction object.</typeparam>
    /// <seealso cref="InteractionObjectFactory.GetFactoryFor{TInteractionObject}" />
    public class InteractionObjectFactory<TInteractionObject>
        where TInteractionObject : class, OIPropertyBag
    {
        #region Delegates

        /// <summary>
        /// Both hooks are optional, and null means skip. Each factory keeps at most one of each,
        /// because setting a new one replaces the old.
        /// </summary>
        private System.Action<TInteractionObject> _preInitializeAction = null;
        private System.Action<TInteractionObject> _postInitializeAction = null;

        #endregion

        /// <summary>
        /// Creates a new instance of <see cref="TInteractionObject" />, initializing it from another object, specified by
        /// <paramref name="sourceBag" />.
        /// </summary>
        /// <param name="sourceBag">The source object.</param>
        /// <returns>A new instance of <typeparam name="TInteractionObject" />, initialized from <paramref name="sourceBag" />.</returns>
        public TInteractionObject CreateObject(object sourceBag)
        {
            // The object is first wrapped as a property bag, then the overload taking a bag runs
            // with onlyInitializeLooseProperties left at false.
            return CreateObject(ObjectExtensions.ToPropertyBag(sourceBag, false, false, false));
        }

        /// <summary>
        /// Creates a new instance of <see cref="TInteractionObject" />, and optionally initializing it with another
        /// <see cref="OIPropertyBag" /> according to <paramref name="onlyInitializeLooseProperties" />.
        /// </summary>
        /// <param name="sourceBag">The source bag.</param>
        /// <param name="onlyInitializeLooseProperties">if set to <c>true</c>, only copy loosely bound properties.</param>
        /// <returns>
        /// A new instance of <typeparam name="TInteractionObject" />, optionally initialized with the properties contained in
        /// <paramref name="sourceBag" />.
        /// </returns>
        public TInteractionObject CreateObject(OIPropertyBag sourceBag, bool onlyInitializeLooseProperties = false)
        {
            // Handle special case of Interactors. Use Interactor.Create method instead.
            if (typeof(TInteractionObject) == typeof(Interactor))
            {
                // Interactor bypasses Activator and both hooks, so actions registered with
                // UsingPreInitialize and UsingPostInitialize never run for it.
                return Interactor.Create(sourceBag) as TInteractionObject;
            }

            // Check whether there are any callback actions associated with the instance.
            // Create a new instance of the desired type
            var instance = System.Activator.CreateInstance<TInteractionObject>();

            if (_preInitializeAction != null)
            {
                // Runs on the freshly constructed object before any source values are copied, so
                // values copied from the source overwrite what it sets.
                _preInitializeAction(instance);
            }

            // Initialize the instance if possible
            var initableInstance = instance as IInitializableInteractionObject;

            // Types that do not implement IInitializableInteractionObject come back
            // default-constructed, and sourceBag is ignored for them.
            if (initableInstance != null)
            {
                initableInstance.Initialize(sourceBag, onlyInitializeLooseProperties);
            }

            if (_postInitializeAction != null)
            {
                // Runs after initialization, so what it sets wins over values from the source.
                _postInitializeAction(instance);
            }

            // And return it
            return instance;
        }

        /// <summary>
        /// Causes an action to be called before initializing the <typeparamref name="TInteractionObject" />.
        /// </summary>
        /// <param name="action">The action to call.</param>
        /// <returns>The factory itself to allow method chaining.</returns>
        public InteractionObjectFactory<TInteractionObject> UsingPreInitialize(
            System.Action<TInteractionObject> action)
        {
            // Returns this instance, so on DefaultFactory the hook applies to every later
            // CreateObject call for the type.
            _preInitializeAction = action;
            return this;
        }

        /// <summary>
        /// Causes an action to be called after initializing the <typeparamref name="TInteractionObject" />.
        /// </summary>
        /// <param name="action">The action to call.</param>
        /// <returns>The factory itself to allow method chaining.</returns>
        public InteractionObjectFactory<TInteractionObject> UsingPostInitialize(
            System.Action<TInteractionObject> action)
        {
            _postInitializeAction = action;
            return this;
        }

        /// <summary>
        /// One shared factory per closed generic type, created when the type is first used. The
        /// static CreateObject helpers go through it, so hooks set on it affect all of them.
        /// </summary>
        internal static InteractionObjectFactory<TInteractionObject> DefaultFactory =
            InteractionObjectFactory.GetFactoryFor<TInteractionObject>();
    }

    /// <summary>
    /// Factory class for <see cref="OIPropertyBag" /> objects.
    /// </summary>
    /// <seealso cref="InteractionObjectFactory{TInteractionObject}" />
    public static class InteractionObjectFactory
    {
        /// <summary>
        /// Create a new instance of <typeparamref name="TInteractionObject" />, initializing it from another object.
        /// </summary>
        /// <typeparam name="TInteractionObject">The type of the interaction object.</typeparam>
        /// <param name="sourceObject">The source object.</param>
        /// <returns>
        /// A new instance of <typeparamref name="TInteractionObject" />.
        /// </returns>
        public static TInteractionObject CreateObject<TInteractionObject>(object sourceObject)
            where TInteractionObject : class, OIPropertyBag
        {
            return InteractionObjectFactory<TInteractionObject>.DefaultFactory.CreateObject(sourceObject);
        }

        /// <summary>
        /// Creates a new instance of <typeparamref name="TInteractionObject" />, and optionally initializing it with another <see cref="OIPropertyBag" />.
        /// </summary>
        /// <typeparam name="TInteractionObject">The type of the interaction object.</typeparam>
        /// <param name="sourceBag">The property bag to initialize from.</param>
        /// <returns>
        /// The <c> onlyInitializeLooseProperties </c> is by default set to <c> false </c>
        /// </returns>
        public static TInteractionObject CreateObject<TInteractionObject>(
            OIPropertyBag sourceBag = null)
            where TInteractionObject : class, OIPropertyBag
        {
            return InteractionObjectFactory<TInteractionObject>.DefaultFactory.CreateObject(sourceBag, false);
        }

        /// <summary>
        /// Gets the factory for the specified type.
        /// </summary>
        /// <typeparam name="TInteractionObject">The type of the interaction object.</typeparam>
        /// <returns>A factory instance for the specified type.</returns>
        public static InteractionObjectFactory<TInteractionObject> GetFactoryFor<TInteractionObject>()
            where TInteractionObject : class, OIPropertyBag
        {
            // Returns a new factory each time, with no hooks, that is independent of
            // DefaultFactory.
            return new InteractionObjectFactory<TInteractionObject>();
        }
    }
}
