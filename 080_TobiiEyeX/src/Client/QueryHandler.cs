/*
 * Callback that receives one Query object and returns nothing.
 */
namespace Tobii.EyeX.Client
{
    public delegate void QueryHandler(Query query);
}
