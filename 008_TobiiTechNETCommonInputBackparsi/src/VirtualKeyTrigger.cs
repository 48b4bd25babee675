/*
 * Key trigger that matches a button token when its button is in a set of virtual keys; the button
 * state is handed to the base class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    [DataContract(Namespace = "Tobii", Name = "VirtualKeyTrigger")]
    public class VirtualKeyTrigger : KeyInputTriggerBase
    {
        /// <summary>
        /// The parameterless form uses a CompositeVirtualKey built with no arguments and the Down
        /// state.
        /// </summary>
        public VirtualKeyTrigger() : this(new CompositeVirtualKey(), ButtonState.Down)
        {
        }

        public VirtualKeyTrigger(CompositeVirtualKey triggerKey, ButtonState triggerState) : base(triggerState)
        {
            TriggerKeys = triggerKey;
        }

        [DataMember(Name = "TriggerKeys")]
        public CompositeVirtualKey TriggerKeys { get; set; }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This class cannot be further reduced")]
        protected override bool CheckKey(ButtonInputToken inputToken)
        {
            // Tests membership only; the token's state and modifiers are not checked here.
            return TriggerKeys.Keys.Contains(inputToken.Button);
        }

        /// <summary>
        /// Runs the same membership test on any key, without needing a token.
        /// </summary>
        public bool HasTriggerKey(VirtualKey key)
        {
            return TriggerKeys.Keys.Contains(key);
        }
    }
}
