/*
 * Assembly-internal one- and two-argument function delegates, each returning TReturn.
 */
namespace Tobii.EyeX.Client
{
    internal delegate TReturn Func<TArg1, TReturn>(TArg1 arg1);
    internal delegate TReturn Func<TArg1, TArg2, TReturn>(TArg1 arg1, TArg2 arg2);
}
