/*
 * Builds one root-level interactor for each top-level window that lies within a snapshot's bounds
 * or is named in the snapshot's window ids. CreateTopLevelInteractors runs three steps in a fixed
 * order: it collects on-screen window infos inside the bounds into AllWindowInfos, adds the
 * snapshot's own window ids with null info, and then turns each entry into an interactor or marks
 * it for deletion. These steps share the helper's dictionaries and set, so an instance serves one
 * snapshot: a second run would hit Dictionary.Add with keys it already holds. Callers read the
 * results back through the public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Windows;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Mediation
{
    public sealed class TopLevelInteractorsHelper
    {
        private const string TopLevelInteractorPrefix = "TopLevelInteractor_";
        /// <summary>
        /// Set by the out parameter of GetWindowInfosWithinRectangle during the bounds query and
        /// left at IntPtr.Zero until then.
        /// </summary>
        private nint _focusedWindow = IntPtr.Zero;
        private readonly HashSet<string> _deletingWindowsIds = new HashSet<string>();
        private readonly Dictionary<string, IInteractor> _topLevelInteractors = new Dictionary<string, IInteractor>();
        /// <summary>
        /// Keyed by window id string; a null value marks a window known only from the snapshot's
        /// ids, whose info is looked up later.
        /// </summary>
        private readonly Dictionary<string, WindowInfoMgd2> _allWindowInfos = new Dictionary<string, WindowInfoMgd2>();
        private readonly IWindowManager _windowManager;
        private readonly ISpaceChanger _spaceChanger;

        public TopLevelInteractorsHelper(IWindowManager windowManager, ISpaceChanger spaceChanger)
        {
            _windowManager = windowManager;
            _spaceChanger = spaceChanger;
        }

        public IntPtr FocusedWindow => _focusedWindow;

        public Dictionary<string, WindowInfoMgd2> AllWindowInfos => _allWindowInfos;

        public HashSet<string> DeletingWindowsIds => _deletingWindowsIds;

        public Dictionary<string, IInteractor> TopLevelInteractors => _topLevelInteractors;

        /// <summary>
        /// Both steps run even when the bounds query reports a problem, so the returned flag can be
        /// false while interactors were still built for every resolvable window.
        /// </summary>
        public bool CreateTopLevelInteractors(Bounds bounds, List<string> snapshotWindowIds)
        {
            var retVal = GetWindowsCoveredBySnapshotBounds(bounds);

            UnionWindowIds(snapshotWindowIds);

            if (!CreateTopLevelInteractorsForWindows()) { return false; }

            return retVal;
        }

        private bool GetWindowsCoveredBySnapshotBounds(IBounds bounds)
        {
            var retVal = true;
            // The snapshot bounds are converted to pixel space for the window manager query;
            // interactor bounds are converted back with ToMmSpace.
            Rectangle pixelSpaceRect = _spaceChanger.ToPixelSpace(bounds.ToRectangleNoTypeCheck());
            var windowInfos = _windowManager.GetWindowInfosWithinRectangle(pixelSpaceRect, out _focusedWindow);
            foreach (var windowInfo in windowInfos)
            {
                string id;
                // Ordinary windows use the handle's decimal string as id; virtual windows are
                // mapped to their id by the window manager, and one that can't be mapped is
                // skipped and turns the result false.
                if (!VirtualWindowHelper.IsVirtualWindow(windowInfo.hwnd))
                {
                    id = windowInfo.hwnd.ToString();
                }
                else if (!_windowManager.TryGetVirtualWindowIdByShotgunId(windowInfo.hwnd, out id))
                {
                    this.LogInfo("Virtual Window Id has been deleted from WindowManager cache but still exists in shotgun.");
                    retVal = false;
                    continue;
                }
                
                // If two window infos map to the same id, the first one found is kept.
                if (!_allWindowInfos.ContainsKey(id)) { _allWindowInfos.Add(id, windowInfo); }
            }

            return retVal;
        }

        private void UnionWindowIds(IEnumerable<string> snapshotWindowIds)
        {
            // Snapshot ids already found on screen keep their real window info; only the rest get
            // a null placeholder.
            foreach (var snapshotWindowId in snapshotWindowIds.Where(snapshotWindowId => !_allWindowInfos.ContainsKey(snapshotWindowId)))
            {
                _allWindowInfos.Add(snapshotWindowId, null);
            }
        }

        private bool CreateTopLevelInteractorsForWindows()
        {
            var retVal = true;
            foreach (var winId in _allWindowInfos.Keys)
            {
                // The global interactor window gets no top-level interactor; its interactors are
                // added as they are by TopLevelWindowManager.
                if (string.Equals(winId, "GlobalInteractorWindowId", StringComparison.Ordinal)) { continue; }

                var windowInfoUnknown = false;
                var windowInfo = _allWindowInfos[winId];
                // Null info comes from a snapshot-only id, so the id is parsed and the window
                // manager's cache is tried; an id that can't be parsed is logged, turns the result
                // false and is neither built nor marked for deletion.
                if (windowInfo == null)
                {
                    if (TryGetWindowId(winId, out var windowId))
                    {
                        windowInfo = _windowManager.GetCachedWindowInfo(windowId);
                        if (windowInfo == null)
                        {
                            windowInfoUnknown = true;
                        }
                    }
                    else
                    {
                        this.LogInfo("Found a root-level interactor with an illegal window id: " + winId);
                        retVal = false;
                    }
                }

                // A parsable id with no cached info is marked for deletion, which makes
                // TopLevelWindowManager drop that window's interactors.
                if (windowInfoUnknown)
                {
                    _deletingWindowsIds.Add(winId);
                }
                else if (windowInfo != null)
                {
                    var foundInteractor = CreateTopLevelInteractor(winId, windowInfo);
                    // Keyed by the interactor's WindowId, which is the winId passed in, so
                    // TopLevelInteractors is indexed by the same ids as AllWindowInfos.
                    _topLevelInteractors.Add(foundInteractor.WindowId, foundInteractor);
                }
            }

            return retVal;
        }

        private bool TryGetWindowId(string hwnd, out ulong windowId)
        {
            // Ids without the virtual-window prefix must be decimal numbers, for example "65538"
            // gives 65538; prefixed ids are mapped by the window manager and always report
            // success.
            if (!VirtualWindowHelper.HasVwPrefix(hwnd)) { return TryConvertStrToUlong(hwnd, out windowId); }

            windowId = _windowManager.VirtualWindowIdToShotgunId(hwnd);
            return true;
        }

        private static bool TryConvertStrToUlong(string str, out ulong ul)
        {
            try
            {
                if (ulong.TryParse(str, out var retVal))
                {
                    ul = retVal;
                    return true;
                }
            }
            catch (OverflowException) { }

            ul = 0;
            return false;
        }

        /// <summary>
        /// Copies the window's mask grid (columns, rows and points) into the interactor and
        /// converts the mask rectangle to millimetre space; only called when the mask has columns.
        /// </summary>
        private void BuildMask(WindowInfoMgd2 windowInfo, ref Interactor interactor)
        {
            var mask = new Mask
            {
                ColumnCount = windowInfo.maskCols,
                RowCount = windowInfo.maskRows,
                Data = windowInfo.GetPoints()
            };

            interactor.MaskBounds = _spaceChanger.ToMmSpace(windowInfo.maskRect);
            interactor.Mask = mask;
        }

        private IInteractor CreateTopLevelInteractor(string windowId, WindowInfoMgd2 windowInfo)
        {
            // The interactor id is the prefix plus the window id, for example
            // "TopLevelInteractor_65538"; it hangs under "_RootId" with the window's z order,
            // millimetre bounds and no behaviors.
            var windowRectOfMillimeters = Bounds.CreateRectangular(_spaceChanger.ToMmSpace(windowInfo.winRect));
            var interactor = Interactor.Create(
                TopLevelInteractorPrefix + windowId,
                "_RootId",
                windowId,
                windowInfo.z,
                windowRectOfMillimeters,
                new List<IBehavior>(0), true, false);

            if (windowInfo.maskCols > 0)
            {
                BuildMask(windowInfo, ref interactor);
            }
            
            return interactor;
        }
    }
}
