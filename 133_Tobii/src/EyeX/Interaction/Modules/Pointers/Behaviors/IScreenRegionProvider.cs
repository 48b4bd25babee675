/*
 * Looks up screen regions by point or by device name, selects a region from the current one and an
 * angle delta, and signals region changes.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IScreenRegionProvider {
		event EventHandler RegionsChanged;

		IScreenRegion GetRegionFromPoint(Vector2 position);
		IScreenRegion Get(string displayDeviceName, Vector2 point);
		IScreenRegion SelectRegion(IScreenRegion current, Vector2 deltaAngle, string deviceName);
	}
}
