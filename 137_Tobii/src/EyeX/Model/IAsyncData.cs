/*
 * Outcome of an asynchronous call: the returned InteractionObject, a typed view of it, an error
 * message and, when available, a result code; disposable.
 */
namespace Tobii.EyeX.Model
{
    public interface IAsyncData : System.IDisposable
    {
        InteractionObject Data { get; }
        string ErrorMessage { get; }

        TInteractionObject GetDataAs<TInteractionObject>()
            where TInteractionObject : InteractionObject;

        bool TryGetResultCode(out Tobii.EyeX.Framework.ResultCode resultCode);
    }
}
