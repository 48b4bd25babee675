/*
 * Remembers what an agent has published so its interactors can be withdrawn later. Store records
 * each snapshot's window ids, the interactors of snapshots with empty bounds (kept as global
 * interactors), and the interactors whose ids look like virtual window ids. Cleanup then sends
 * three snapshots through the supplied callback: the globals marked deleted, an empty snapshot
 * over every stored window, and one for the stored virtual windows. The stored globals can also be
 * resent disabled or unchanged. Each collection has its own lock, and snapshots are built from
 * copies taken under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents
{
	public class ClientAgentCleanupHelper
	{
		private readonly object _storedGlobalInteractorsLock = new object();

		/// <summary>
		/// Global interactors by id, held as copies; flags are set only on further copies, so the
		/// stored state stays as received.
		/// </summary>
		private readonly Dictionary<string, IInteractor> _storedGlobalInteractors =
			new Dictionary<string, IInteractor>();

		//Key is interactorId and value is windowId
		private readonly Dictionary<string, string> _virtualWindowInteractors =
			new Dictionary<string, string>();

		private readonly object _virtualWindowInteractorsLock = new object();

		private readonly object _storedWindowIdsLock = new object();
		private readonly HashSet<string> _storedWindowIds = new HashSet<string>();
		/// <summary>
		/// Receives every snapshot this helper builds.
		/// </summary>
		private readonly Action<ISnapshot> _onInteractorsUpdated;

		public ClientAgentCleanupHelper(Action<ISnapshot> onInteractorsUpdated) 
		{ 
			_onInteractorsUpdated = onInteractorsUpdated;
		}

		public void Cleanup()
		{
			DeleteGlobalInteractors();
			SendEmptyInteractionSnapshot();
			SendDeleteVirtualWindowsSnapshot();
		}

		public void Store(ISnapshot snapshot)
		{
			StoreWindowIds(snapshot);
			StoreGlobalInteractors(snapshot);
			StoreVirtualWindowInteractors(snapshot);
		}

		public void DisableAllGlobalInteractors()
		{
			SendGlobalsSnapshot(isEnabled: false);
		}

		public void RestoreAllGlobalInteractors()
		{
			SendGlobalsSnapshot();
		}

		private void SendEmptyInteractionSnapshot()
		{
			IEnumerable<string> windowIds;
			lock (_storedWindowIdsLock)
			{
				windowIds = _storedWindowIds.ToArray();
			}

			// The halved negative origin keeps origin plus size finite: MinValue/2 + MaxValue
			// equals MaxValue/2. The snapshot carries no interactors.
			var bounds = Bounds.CreateRectangular(double.MinValue / 2, double.MinValue / 2, double.MaxValue,
				double.MaxValue);
			var snapshot =
				Snapshot.Create(double.NegativeInfinity, bounds, windowIds);
			_onInteractorsUpdated(snapshot);
		}

		private void SendDeleteVirtualWindowsSnapshot()
		{
			IEnumerable<string> windowIds;
			lock (_storedWindowIdsLock)
			{
				windowIds = _storedWindowIds.Where(IsVirtualWindowId).ToArray();
			}

			var bounds = Bounds.CreateRectangular(0, 0, 1, 1);
			var snapshot = Snapshot.Create(double.NegativeInfinity, bounds, windowIds);
			KeyValuePair<string, string>[] virtualInteractors;
			lock (_virtualWindowInteractorsLock)
			{
				virtualInteractors = _virtualWindowInteractors.ToArray();
			}
			// Each recorded virtual interactor is added back under its own id and window id, so
			// the snapshot names each one explicitly.
			foreach (var virtualInteractor in virtualInteractors)
			{
				var interactor = Interactor.Create(
					virtualInteractor.Key,
					"_VWId",
					virtualInteractor.Value,
					0,
					null,
					new List<IBehavior> { Behavior.Create(BehaviorType.ActivatableOnlyWhenEngaged) },
					true,
					true);

				snapshot.AddInteractor(interactor);
			}

			_onInteractorsUpdated(snapshot);
		}

		private static bool IsVirtualWindowId(string windowId)
		{
			// Guid.ToString() gives 36 characters, so an id qualifies only if it is longer than 37
			// characters and "_VW/" starts at index 37, after a GUID and one delimiter character.
			var guidLength = (Guid.Empty).ToString().Length;
			var delimiterLength = 1;

			var windowIdMinLength = guidLength + delimiterLength;
			if (windowId.Length <= windowIdMinLength) return false;
			var idAfter = windowId.Substring(windowIdMinLength);
			return idAfter.StartsWith("_VW/", StringComparison.Ordinal);
		}

		private void DeleteGlobalInteractors()
		{
			SendGlobalsSnapshot(isDeleted: true);
		}

		/// <summary>
		/// With both flags null each copy is sent as stored, which is how
		/// RestoreAllGlobalInteractors resends them. The window id and empty bounds match what
		/// StoreGlobalInteractors treats as global.
		/// </summary>
		private void SendGlobalsSnapshot(bool? isEnabled = null, bool? isDeleted = null)
		{
			var snapshot = Snapshot.Create(
				double.NegativeInfinity,
				Bounds.Empty,
				new List<string> { "GlobalInteractorWindowId" });

			lock (_storedGlobalInteractorsLock)
			{
				foreach (var interactor in _storedGlobalInteractors.Values)
				{
					var newInteractor = Interactor.Create(interactor);
					if (isEnabled.HasValue)
					{
						newInteractor.IsEnabled = isEnabled.Value;
					}
					if (isDeleted.HasValue)
					{
						newInteractor.IsDeleted = isDeleted.Value;
					}

					snapshot.AddInteractor(newInteractor);
				}
			}
			
			_onInteractorsUpdated(snapshot);
		}

		private void StoreWindowIds(ISnapshot snapshot)
		{
			lock (_storedWindowIdsLock)
			{
				var windowIds = snapshot.WindowIds.Where(id => id != null);
				foreach (var windowId in windowIds)
				{
					// The global interactor window is excluded, so the empty snapshot in Cleanup
					// does not cover it.
					if (windowId == "GlobalInteractorWindowId") continue;
					_storedWindowIds.Add(windowId);
				}
			}
		}

		private void StoreGlobalInteractors(ISnapshot snapshot)
		{
			// Only snapshots with empty bounds are taken to hold global interactors.
			if (snapshot.Bounds.BoundsType != BoundsType.Empty) return;

			lock (_storedGlobalInteractorsLock)
			{
				foreach (var interactor in snapshot.Interactors)
				{
					// Remove then Add replaces an earlier interactor that has the same id.
					_storedGlobalInteractors.Remove(interactor.Id);

					//Interacor is copied since snapshot will be disposed and the interactors pooled.
					var storedInteractor = Interactor.Create(interactor);
					_storedGlobalInteractors.Add(interactor.Id, storedInteractor);
				}
			}
		}

		private void StoreVirtualWindowInteractors(ISnapshot snapshot)
		{
			var virtualInteractors = snapshot.Interactors.Where(interactor => IsVirtualWindowId(interactor.Id));
			lock (_virtualWindowInteractorsLock)
			{
				foreach (var interactor in virtualInteractors)
				{
					// The indexer overwrites, so the last window id seen for an interactor wins.
					_virtualWindowInteractors[interactor.Id] = interactor.WindowId;
				}
			}
		}

		public bool IsGlobalInteracor(string interactorId)
		{
			lock (_storedGlobalInteractorsLock)
			{
				return _storedGlobalInteractors.ContainsKey(interactorId);
			}
		}
	}
}
