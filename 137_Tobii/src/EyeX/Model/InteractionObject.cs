using System;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Abstract class that provides a shorthand for interaction objects that implement <see cref="IInteractionObject"/>.
    /// </summary>
    /// <typeparam name="TInteractionObject"> The type of the derived interaction object. </typeparam>
    public abstract class InteractionObject<TInteractionObject> : InteractionObject where TInteractionObject : InteractionObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InteractionObject{T}"/> class.
        /// </summary>
        /// <param name="context"> The context that is used for communication with the EyeX Engine. </param>
        /// <param name="handle"> A handle provided by the EyeX Engine. </param>
        /// <param name="shouldReleaseHandle"> If <c>true</c> the handle will be released when the object is finalized or disposed. </param>
        protected InteractionObject(Context context, IntPtr handle, bool shouldReleaseHandle = true)
            : base(context, handle, shouldReleaseHandle)
        {
        }
    }
}
