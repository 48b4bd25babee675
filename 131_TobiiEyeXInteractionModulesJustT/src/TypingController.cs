/*
 * Tracks whether the user is typing. Each keyboard token added to the input history sets IsTyping
 * and restarts a delay timer, and the timer clears IsTyping once no keyboard input has arrived
 * within the configured delay. IsTypingChanged fires only on real transitions. Enable and Disable
 * add and remove the input history subscription.
 */
using System;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	internal class TypingController
	{
		private readonly IInputEngine _inputEngine;
		private readonly IUserSettings _userSettings;
		private readonly IThrottledInvoker _typingInvoker;

		private Boolean _isTyping;

		/// <summary>
		/// Starting with an empty handler lets the setter raise the event without a null check.
		/// </summary>
		public event EventHandler IsTypingChanged = (e, t) => { };

		public TypingController(IInputEngine inputEngine, IUserSettings userSettings, IThrottledInvoker typingInvoker)
		{
			_inputEngine = inputEngine;
			_userSettings = userSettings;
			_typingInvoker = typingInvoker;
		}

		public Boolean IsTyping
		{
			get
			{
				return _isTyping;
			}
			set
			{
				if (_isTyping == value)
				{
					return;
				}
				_isTyping = value;
				IsTypingChanged(this, EventArgs.Empty);
			}
		}

		public void Enable()
		{
			_inputEngine.InputHistoryUpdated += InputEngineOnInputHistoryUpdated;
		}

		public void Disable()
		{
			_inputEngine.InputHistoryUpdated -= InputEngineOnInputHistoryUpdated;
		}

		private void InputEngineOnInputHistoryUpdated(object sender, InputHistoryEventArgs inputHistoryEventArgs)
		{
			// Other token types neither start nor extend typing.
			if (!(inputHistoryEventArgs.History.NewestInputToken is KeyboardInputToken))
			{
				return;
			}

			IsTyping = true;
			// With a delay of 500 ms and keys at 0 ms and 300 ms, the second trigger pushes the
			// deadline back, so IsTyping turns false at about 800 ms.
			_typingInvoker.Trigger(OnStoppedTyping, _userSettings.JustType.NoTriggerDelayAfterTypingMs, TriggerMethod.Delay);
		}

		private void OnStoppedTyping()
		{
			IsTyping = false;
		}
	}
}
