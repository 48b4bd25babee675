/*
 * Contract for registering prioritized warp-target callbacks, reporting whether a mouse button is
 * held, and requesting cursor warps. Its optional flags default to requiring different screens and
 * disallowing mouse down.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IMouseTriggeredWarpProcessManager {
		void RegisterMouseTriggeredWarpProcess(int priority, Func<CursorWarpTarget> callback);

		void UnRegisterMouseTriggeredWarpProcess(Func<CursorWarpTarget> callback);

		bool IsMouseButtonHeld { get; }

		void RequestWarpTo(CursorWarpTarget warpTarget, bool requireDifferentScreens = true,
			bool allowMouseDown = false);
	}
}
