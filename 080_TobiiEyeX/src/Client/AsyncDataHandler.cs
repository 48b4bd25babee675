/*
 * Callback signature that receives one AsyncData object and returns nothing.
 */
namespace Tobii.EyeX.Client
{
    public delegate void AsyncDataHandler(AsyncData asyncData);
}
