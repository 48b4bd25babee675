/*
 * Decides, one key event at a time, whether keyboard input is captured while the visualization is
 * shown. An Escape press returns true and raises DismissKeyPressed, and a one-shot flag makes the
 * next key event return true as well. A key-down of a letter, digit, OEM, numpad, Return, Space,
 * Delete or Backspace key raises BeforeTriggerKeyPressed, turns the profile off and returns false.
 * Other keys and all key-ups return false without changing state.
 */
using System;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	internal class JustTypeAcquisitionProfile : IInputAcquisitionProfile
	{
		private Boolean _isDismissing;

		public event EventHandler BeforeTriggerKeyPressed;

		public event EventHandler DismissKeyPressed;

		public Boolean IsEnabled { get; set; }

		public Boolean IsButtonAcquired(KeyData keyData)
		{
			// Checked before IsEnabled, so the key event after an Escape press, such as its
			// release, returns true even after the view was turned off, and the flag then clears
			// itself.
			if (_isDismissing)
			{
				_isDismissing = false;
				return true;
			}

			if (!IsEnabled)
			{
				return false;
			}

			if (IsDismissKeyPressed(keyData))
			{
				DismissKeyPressed?.Invoke(this, EventArgs.Empty);
				return true;
			}

			if (IsButtonIgnored(keyData))
			{
				return false;
			}

			BeforeTriggerKeyPressed?.Invoke(this, EventArgs.Empty);

			// After the first typed key, later keys fail the IsEnabled check until something sets
			// IsEnabled to true again.
			IsEnabled = false;
			return false;
		}

		public void Clear()
		{
		}

		public Boolean IsMouseMoveAcquired { get; }

		public Boolean IsMouseVerticalScrollAcquired { get; }

		public Boolean IsMouseHorizontalScrollAcquired { get; }

		public Boolean AnyMouseButtonAcquired { get; }

		public event EventHandler AnyMouseButtonAcquiredChanged { add { } remove { } }

		private Boolean IsDismissKeyPressed(KeyData keyData)
		{
			// Only the key-down of Escape counts, and it arms the one-shot flag as a side effect.
			if (keyData.Key == VirtualKey.VK_ESCAPE && keyData.ButtonState == ButtonState.Down)
			{
				_isDismissing = true;
				return true;
			}
			return false;
		}

		// Tries to ignore every button that is not a letter nor a number, so that the block
		// stays in focus when e.g. end-of-line is pressed.
		private Boolean IsButtonIgnored(KeyData keyData)
		{
			if (keyData.ButtonState == ButtonState.Up)
			{
				return true;
			}

			// The range checks rely on the numeric order of the enum values; a key counts as
			// normal if it falls inside any of the three ranges or is one of the four named keys.
			Int32 key = (Int32)keyData.Key;

			Boolean isNormalKey =
				(key >= (Int32)VirtualKey.VK_LETTER_0 && key <= (Int32)VirtualKey.VK_LETTER_Z)
				|| (key >= (Int32)VirtualKey.VK_OEM_1 && key <= (Int32)VirtualKey.VK_OEM_8)
				|| (key >= (Int32)VirtualKey.VK_NP_0 && key <= (Int32)VirtualKey.VK_NP_9)
				|| keyData.Key == VirtualKey.VK_RETURN 
				|| keyData.Key == VirtualKey.VK_SPACE
				|| keyData.Key == VirtualKey.VK_DELETE
				|| keyData.Key == VirtualKey.VK_BACK;

			// "Normal" keys are not ignored.
			return isNormalKey ? false : true;
		}
	}
}
