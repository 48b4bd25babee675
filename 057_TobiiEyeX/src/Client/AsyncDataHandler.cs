/*
 * Callback signature taking one AsyncData, used as a completion handler by context calls.
 */
namespace Tobii.EyeX.Client
{

    public delegate void AsyncDataHandler(AsyncData asyncData);

}
