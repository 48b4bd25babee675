/*
 * Disposable stream that raises display attention changes and returns attention data for a given
 * screen point.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors {
	public interface IDisplayAttentionStream : IDisposable {
		event EventHandler<DisplayAttentionChangeEvent> DisplayAttentionChanged;

		DisplayAttentionData GetDisplayAttentionDataFromPoint(Vector2 screenPoint);
	}
}
