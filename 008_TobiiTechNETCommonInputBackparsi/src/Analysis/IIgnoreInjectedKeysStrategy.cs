/*
 * Lets a caller decide, for each key event, whether injected input is ignored.
 */
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public interface IIgnoreInjectedKeysStrategy
    {
        bool ShouldIgnore(KeyData keyData);
    }
}
