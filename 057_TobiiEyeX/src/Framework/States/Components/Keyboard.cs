/*
 * Keyboard tracking space; inherits every TrackingSpace member and adds none.
 */
namespace Tobii.EyeX.Framework.States.Components
{
	using System.Reactive.Linq;
	
	using Tobii.EyeX.Client;

	internal class Keyboard : TrackingSpace
	{
	}
}
