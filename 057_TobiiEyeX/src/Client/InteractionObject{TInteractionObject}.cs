/*
 * Generic layer over InteractionObject that adds no members. Its constructor forwards the context,
 * handle and release flag, which defaults to true, to the base.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Client
{
    public abstract class InteractionObject<TInteractionObject> : InteractionObject
        where TInteractionObject : InteractionObject
    {
        protected InteractionObject(Context context, System.IntPtr handle, bool shouldReleaseHandle = true) : base(context, handle, shouldReleaseHandle)
        {
        }
    }
}
