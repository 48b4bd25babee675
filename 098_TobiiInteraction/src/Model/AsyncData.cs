using System;
using Tobii.EyeX.Client;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Model
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    /// <summary>
    /// The outcome of an asynchronous operation, or a message, from the engine: a result code and the
    /// object it carries (a state bag, a query, an event, a notification), if any.
    /// </summary>
    public class AsyncData : InteractionObject<AsyncData>, IAsyncData
    {
        internal AsyncData(Context context, IntPtr hAsyncData) : base(context, hAsyncData)
        {
        }

        public InteractionObject Data
        {
            get
            {
                IntPtr hData;
                return EyeX.GetAsyncDataContent(this, out hData).Validate(ResultCode.NotFound) ? Context.CreateInteractionObject(hData) : null;
            }
        }

        public string ErrorMessage
        {
            get
            {
                var data = Data;
                return data == null ? null : data.GetPropertyValue<string>(Literals.ErrorMessage);
            }
        }

        public TInteractionObject GetDataAs<TInteractionObject>() where TInteractionObject : InteractionObject
        {
            return Data as TInteractionObject;
        }

        public bool TryGetResultCode(out ResultCode resultCode)
        {
            return EyeX.GetAsyncDataResultCode(this, out resultCode) == ResultCode.Ok;
        }
    }
}
