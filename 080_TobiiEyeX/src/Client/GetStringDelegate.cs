/*
 * String query that fills a StringBuilder, with the length passed by reference.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    internal delegate ResultCode GetStringDelegate(System.Text.StringBuilder stringBuilder, ref int bufferSize);
}
