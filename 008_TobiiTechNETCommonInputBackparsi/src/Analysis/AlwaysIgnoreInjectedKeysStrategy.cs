/*
 * Answers true for every key, so KeyboardAnalyzer drops every injected key-down and key-up event
 * before tracking it.
 */
using System;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    /// <inheritdoc />
    public class AlwaysIgnoreInjectedKeysStrategy : IIgnoreInjectedKeysStrategy
    {
        /// <inheritdoc />
        public Boolean ShouldIgnore(KeyData keyData)
        {
            return true;
        }
    }
}
