/*
 * Base state component for screen, headset, keyboard and light spaces, holding an id, an assigned
 * tracker number and an attention stream.
 */
namespace Tobii.EyeX.Framework.States.Components
{
	using System;
	using System.Collections.Generic;

	using Tobii.EyeX.Client;
	using Tobii.EyeX.Client.Interop;

	/// <summary>
	/// A tracking space, e.g. screen, headset or keyboard
	/// </summary>
	public class TrackingSpace : IComposedStateComponent, IDependingStateComponent
	{
		public IEnumerable<PropertyPath> NeedsPaths { get; private set; }

		public IEnumerable<PropertyPath> ComponentForPaths { get; private set; }

		/// <summary>
		/// Returns true at once, without checking NeedsPaths or any other state.
		/// </summary>
		public bool ResolveDependencies()
		{
			return true;
		}

		public int Id { get; set; }

		public int AssignedTracker { get; set; }

		public IObservable<bool> HasAttention { get; private set; }
	}
}
