using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Core
{
	/// <summary>
	/// A binding between a command, like ExecutionForeground, and a composite input trigger, like the key combination F1 + F2.
	/// </summary>
	/// <typeparam name="T">The type of the command.</typeparam>
	public class CommandKeyBinding<T> : IPropertyBagConvertible
	{
		/// <summary>
		/// Constructs a new instance of Tobii.EyeX.Core.CommandKeyBinding`1.
		/// </summary>
		public CommandKeyBinding()
		{
			// This list must stay growable because FromPropertyBag fills it after construction.
			KeyTriggers = new List<InputTriggerBase>();
		}

		/// <summary>
		/// Constructs a new instance of Tobii.EyeX.Core.CommandKeyBinding`1.
		/// </summary>
		/// <param name="interactionMode">Mode which should be identified.</param>
		/// <param name="keyTriggers">Keys which should be triggered.</param>
		/// <param name="consume">Should the trigger event be consumed.</param>
		public CommandKeyBinding(T interactionMode, IEnumerable<InputTriggerBase> keyTriggers, bool consume)
		{
			InteractionMode = interactionMode;
			// The triggers are copied into an array, so later changes to the source sequence do
			// not reach this binding, and this list is fixed-size: Add on it would throw.
			KeyTriggers = keyTriggers.ToArray();
			Consume = consume;
			// A zero Order means the binding is unordered; any non-zero value must be unique among
			// the bindings of a single profile.
			Order = 0;
		}

		/// <summary>
		/// Gets the command ID.
		/// </summary>
		public T InteractionMode { get; private set; }

		/// <summary>
		/// Gets the input trigger.
		/// </summary>
		public IList<InputTriggerBase> KeyTriggers { get; private set; }

		/// <summary>
		/// Get whether the input should be consumed.
		/// </summary>
		public bool Consume { get; private set; }

		/// <summary>
		/// Trigger processing order for a given profile. This field can be used to control the 
		/// order in which processing occur in a given profile that are waiting for same trigger 
		/// to occur.
		/// If you are not using this field you should always initialize it with 0. 
		/// 
		/// NOTE: If if you use a non zero value you must make sure it unqiue within all bindings 
		/// in a single profile.
		/// </summary>
		public int Order { get; set; }

		public IPropertyBag ConvertToPropertyBag()
		{
			var bagBuledr = new PropertyBagBuilder();
			// These keys must match the ones FromPropertyBag reads back; Order is not written, so
			// a restored binding always has Order 0.
			bagBuledr.Add("ActionType", InteractionMode);
			bagBuledr.Add("KeyTriggers", KeyTriggers);
			bagBuledr.Add("Consume", Consume);

			return bagBuledr.Build();
		}

		public static CommandKeyBinding<T> FromPropertyBag(IPropertyBag propertyBag)
		{
			var interactionMode = propertyBag.GetValue<T>("ActionType");
			var consume = propertyBag.GetValue<bool>("Consume");
			// Each element is cast to IPropertyBag in the loop below, so an element of any other
			// type throws InvalidCastException.
			var keyTriggers = propertyBag.GetValue<object[]>("KeyTriggers");
			CommandKeyBinding<T> keyBinding = new CommandKeyBinding<T>()
			{
				InteractionMode = interactionMode,
				Consume = consume
			};
			foreach (IPropertyBag keyTrigger in keyTriggers)
			{
				// Every trigger is restored as a VirtualKeyTrigger, whatever trigger type was
				// originally saved.
				var vkTrigger = VirtualKeyTriggerFromPropertyBag(keyTrigger);
				keyBinding.KeyTriggers.Add(vkTrigger);
			}
			return keyBinding;
		}

		public static VirtualKeyTrigger VirtualKeyTriggerFromPropertyBag(IPropertyBag propertyBag)
		{
			var vkTrigger = new VirtualKeyTrigger
			{
				TriggerState = propertyBag.GetValue<ButtonState>("TriggerState"),
				TriggerKeyModifiers = propertyBag.GetValue<ModifierKeys>("TriggerKeyModifiers")
			};
			// The keys sit one level deeper, inside a nested "TriggerKeys" bag under "Keys"; each
			// element must be a VirtualKey or the cast in the loop throws.
			var keys = propertyBag.GetValue<IMutablePropertyBag>("TriggerKeys").GetValue<object[]>("Keys");
			foreach (VirtualKey key in keys)
			{
			    vkTrigger.TriggerKeys.Keys.Add(key);
			}
			return vkTrigger;
	    }
	}
}
