using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using System.Collections.Generic;
using System.Text;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    /// <summary>
    /// Hierarchical state store; values are addressed by path entries joined with dots.
    /// </summary>
    public partial class StateBag :
        InteractionObject<StateBag>
    {
        internal StateBag(Context context, System.IntPtr hStateBag)
            : base(context, hStateBag, true)
        {
        }

        public string StatePath
        {
            get
            {
                return EyeXUtils.GetString(this, EyeX.GetStateBagPath);
            }
        }

        /// <summary>
        /// Loads the value of a state property. It requires the full path of the state in order to read it. 
        /// Each element of the state path must be an individual string entry.
        /// </summary>
        /// <typeparam name="TValue">The type to convert the value into upon reading it</typeparam>
        /// <param name="value">The resulting value</param>
        /// <param name="path">An individual entry of the state path. This method will join each entry to build the full path.</param>
        /// <returns>True if the state property was successfully read, or false if it does not exist or if it
        /// could not be converted into the given type.</returns>
        public bool TryGetStateValue<TValue>(out TValue value, params string[] path)
        {
            string statePath = BuildStatePath(path);

            IntPtr hProperty;
            // A missing state gives NullInteractionObject, which turns into false instead of an
            // exception.
            if (EyeX.GetPropertyForStateValue(this, out hProperty, statePath, GetPropertyForStateValueFlags.Read).Validate(ResultCode.NullInteractionObject))
            {
                var property = new Property(Context, hProperty);
                try
                {
                    value = property.GetValueAs<TValue>();
                }
                catch (System.InvalidCastException)
                {
                    value = default(TValue);
                    return false;
                }
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Loads the enumerated value of a state property. It requires the full path of the state in order to read it. 
        /// Each element of the state path must be an individual string entry.
        /// </summary>
        /// <typeparam name="TValue">The type to convert each value into upon reading it</typeparam>
        /// <param name="value">The resulting enumerated values </param>
        /// <param name="path">An individual entry of the state path. This method will join each entry to build the full path.</param>
        /// <returns>True if the state property was successfully read, or false if it does not exist or if it
        /// could not be converted into the given type.</returns>
        public bool TryGetStateValueAsEnumerable<TValue>(out IEnumerable<TValue> value, params string[] path)
        {
            string statePath = BuildStatePath(path);

            IntPtr hProperty;
            if (EyeX.GetPropertyForStateValue(this, out hProperty, statePath, GetPropertyForStateValueFlags.Read).Validate(ResultCode.NullInteractionObject))
            {
                var property = new Property(Context, hProperty);
                try
                {
                    // Elements are converted lazily, so a bad element throws during later
                    // enumeration, not here, and the method may still return true.
                    value = property.GetValueAsEnumerable<TValue>();
                }
                catch (System.InvalidCastException)
                {
                    value = null;
                    return false;
                }
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Loads the value of a state property or the default value corresponding to <typeparamref name="TValue"/> if it does not exist.
        /// It requires the full path of the state in order to read it. 
        /// Each element of the state path must be an individual string entry.
        /// </summary>
        /// <typeparam name="TValue">The type to convert the value into upon reading it</typeparam>
        /// <param name="path">An individual entry of the state path. This method will join each entry to build the full path.</param>
        public TValue GetStateValueOrDefault<TValue>(params string[] path)
        {
            TValue value;
            if (TryGetStateValue<TValue>(out value, path))
            {
                return value;
            }
            return default(TValue);
        }

        /// <summary>
        /// Sets the value for a given state property. It requires the full path of the state in order to set it. 
        /// Each element of the state path must be an individual string entry.
        /// </summary>
        /// <typeparam name="TValue">The type of the value</typeparam>
        /// <param name="value">The value to assign</param>
        /// <param name="path">An individual entry of the state path. This method will join each entry to build the full path.</param>
        public void SetStateValue<TValue>(TValue value, params string[] path)
        {
            string statePath = BuildStatePath(path);

            IntPtr hProperty;
            // CreateIfNecessary creates missing path entries, so writing never fails for a missing
            // state.
            EyeX.GetPropertyForStateValue(this, out hProperty, statePath, GetPropertyForStateValueFlags.CreateIfNecessary).Validate();

            Property property = new Property(Context, hProperty);
            property.Value = value;
        }

        /// <summary>
        /// Asynchronously writes the state back to the underlying engine.
        /// </summary>
        /// <param name="completionHandler">Invoked when the operation has completed.</param>
        public void SetAsync(AsyncDataHandler completionHandler)
        {
            Context context = Context;
            AsyncDataCallback completionCallback = null;
            // Unlike Snapshot.CommitAsync, the delegate is released outside SafeInvokeClientCode,
            // so it is released even when the handler throws.
            completionCallback = delegate(System.IntPtr hAsyncData, System.IntPtr userParam)
            {
                context.SafeInvokeClientCode(() =>
                {
                    AsyncData asyncData = new AsyncData(context, hAsyncData);
                    if (completionHandler != null)
                        completionHandler(asyncData);
                });
                context.DontKeepAlive(completionCallback);
            };
            context.KeepAlive(completionCallback);
            EyeX.SetStateAsync(this, completionCallback, System.IntPtr.Zero).Validate();
        }

        /// <summary>
        /// For example, entries "eyeTracking" and "state" become "eyeTracking.state"; an empty
        /// array gives an empty path, and entries that contain dots are not escaped.
        /// </summary>
        private string BuildStatePath(string[] path)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < path.Length; ++i)
            {
                if (i != 0)
                    sb.Append(".");
                sb.Append(path[i]);
            }
            return sb.ToString();
        }
    }
}
