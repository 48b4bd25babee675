/*
 * Keeps a window cache current through an IWindowManager. Each hook callback rebuilds the cache
 * and, for two specific codes, raises WindowRemoved. TentativePopulate rebuilds only when the last
 * rebuild is at least a second old.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ICachePopulator))]
	internal class CachePopulator : ICachePopulator
	{
		/// <summary>
		/// Checks how old we allow the "cache-age" to be
		/// </summary>
		private const int MaxCacheAgeMs = 1000;
		/// <summary>
		/// This is set by every rebuild, including hook-driven ones, so a callback also postpones
		/// the next tentative rebuild.
		/// </summary>
		private double _lastCaching;
		private readonly ITimestamper _timestamper;
		private readonly IWindowManager _windowManager;

		/// <inheritdoc />
		public event EventHandler<WindowRemovedEventArgs> WindowRemoved;

		[ImportingConstructor]
		public CachePopulator([Import] ITimestamper timestamper, [Import] IWindowManager windowManager)
		{
			_timestamper = timestamper;
			_windowManager = windowManager;
			// Hooks are registered here, so callbacks can arrive as soon as the shared instance is
			// constructed.
			_windowManager.SetHooks(WindowsChangesCallback);
		}

		private void PopulateCache()
		{
			_lastCaching = _timestamper.GetTimestampMs();
			_windowManager.PopulateCache();
		}

		/// <summary>
		///     Always recache
		/// </summary>
		/// <param name="code"></param>
		/// <param name="windowId"></param>
		private void WindowsChangesCallback(uint code, string windowId)
		{
			// The cache is rebuilt before the event is raised, so WindowRemoved handlers run
			// against the refreshed cache.
			PopulateCache();

			switch (code)
			{
				case 0x8003:
				case 0x0016:
					WindowRemoved.RaiseSafe(this, new WindowRemovedEventArgs(code, windowId));
					break;
			}
		}

		/// <inheritdoc />
		public void TentativePopulate()
		{
			double curTime = _timestamper.GetTimestampMs();
			// For example, with the last rebuild at 5000 ms, a call at 5600 returns early because
			// 600 < 1000, and a call at 6000 rebuilds.
			if (curTime - _lastCaching < MaxCacheAgeMs)
			{
				return;
			}

			PopulateCache();
		}
	}
}
