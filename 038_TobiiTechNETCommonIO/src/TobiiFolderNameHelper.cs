/*
 * Shared folder-name constants; being const, their values are compiled into each assembly using
 * them.
 */
namespace Tobii.Tech.NETCommon.IO
{
    public static class TobiiFolderNameHelper
    {
        public const string TobiiFolder                 = "Tobii";
        public const string TobiiInteractionFolder      = "Tobii Interaction";
        public const string TobiiEyeXFolder             = "Tobii EyeX";
    }
}
