/*
 * Wraps a native snapshot handle, the unit in which interactors, bounds and window ids are
 * gathered and then committed to the engine. The static factories create empty, query-bound,
 * query-specific or global-interactor snapshots, and members then add or remove content before
 * CommitAsync sends it. The commit callback is kept alive in the context until it runs or the
 * commit call fails. Manual copying rebuilds bounds and interactors from another snapshot by
 * creating each one here and copying its content.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Client
{
    using EyeX = Tobii.Interaction.Client.Interop.EyeX;

    public class Snapshot : InteractionObject<Snapshot>, ISnapshot
    {

        internal Snapshot(Context context, System.IntPtr hSnapshot)
            : base(context, hSnapshot, true)
        {
        }

        internal static Snapshot Create(Context context)
        {
            System.IntPtr hSnapshot;
            EyeX.CreateSnapshot(context, out hSnapshot).Validate();
            return new Snapshot(context, hSnapshot);
        }

        internal static Snapshot CreateWithQueryBounds(Query query)
        {
            System.IntPtr hSnapshot;
            EyeX.CreateSnapshotWithQueryBounds(query, out hSnapshot).Validate();
            return new Snapshot(query.Context, hSnapshot);
        }

        /// <summary>
        /// The native call yields two handles, so the interactor is handed back through the out
        /// parameter alongside the snapshot.
        /// </summary>
        internal static Snapshot CreateWithGlobalInteractor(Context context, string interactorId, out Interactor interactor)
        {
            System.IntPtr hSnapshot, hInteractor;
            EyeX.CreateGlobalInteractorSnapshot(context, interactorId, out hSnapshot, out hInteractor).Validate();
            interactor = new Interactor(context, hInteractor);
            return new Snapshot(context, hSnapshot);
        }

        internal static Snapshot CreateForQuery(Query query)
        {
            System.IntPtr hSnapshot;
            EyeX.CreateSnapshotForQuery(query, out hSnapshot).Validate();
            return new Snapshot(query.Context, hSnapshot);
        }

        /// <summary>
        /// Returns null when the snapshot has no bounds, since Validate accepts
        /// NullInteractionObject as a valid outcome.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                System.IntPtr hBounds;
                if (EyeX.GetSnapshotBounds(this, out hBounds).Validate(ResultCode.NullInteractionObject))
                {
                    return new Bounds(Context, hBounds);
                }
                return null;
            }
        }

        /// <summary>
        /// Like the query's window ids: the count first, then each id by index into an eagerly
        /// filled list.
        /// </summary>
        public IEnumerable<string> WindowIds
        {
            get
            {
                int count = 0;
                EyeX.GetSnapshotWindowIdCount(this, ref count).Validate();

                List<string> result = new List<string>();
                for (int i = 0; i < count; ++i)
                {
                    string windowId = EyeXUtils.GetString((System.IntPtr strPtr, ref int stringSize) => EyeX.GetSnapshotWindowId(this, i, strPtr, ref stringSize));
                    result.Add(windowId);
                }
                return result;
            }
        }

        public IEnumerable<Interactor> Interactors
        {
            get
            {
                // Each native interactor handle is wrapped in a new Interactor sharing this
                // snapshot's context.
                return EyeXUtils.GetObjects<Interactor>(this, EyeX.GetInteractors, hInteractor => new Interactor(Context, hInteractor));
            }
        }

        /// <summary>
        /// Creates bounds of the given type on the snapshot and returns a wrapper for the new
        /// handle.
        /// </summary>
        public Bounds CreateBounds(BoundsType boundsType)
        {
            IntPtr hBounds;
            EyeX.CreateSnapshotBounds(this, out hBounds, boundsType).Validate();
            return new Bounds(Context, hBounds);
        }

        public void DeleteBounds()
        {
            EyeX.DeleteSnapshotBounds(this).Validate();
        }

        public Interactor CreateInteractor(string interactorId, string parentId, string windowId)
        {
            return Interactor.Create(Context, this, interactorId, parentId, windowId);
        }

        public void RemoveInteractor(string interactorId)
        {
            EyeX.RemoveInteractor(this, interactorId).Validate();
        }

        public void AddWindowId(string windowId)
        {
            EyeX.AddSnapshotWindowId(this, windowId).Validate();
        }

        /// <summary>
        /// The delegate is registered with KeepAlive before being passed to native code so it is
        /// not collected while the engine holds it; it is released either inside the callback,
        /// after the handler, or in the catch block when the commit call itself fails.
        /// </summary>
        public void CommitAsync(AsyncDataHandler completionHandler)
        {
            Context context = Context;
            // Assigned null first so the lambda can refer to its own delegate when releasing it.
            AsyncDataCallback completionCallback = null;
            completionCallback = (hAsyncData, userParam) =>
            {
                context.SafeInvokeClientCode(() =>
                {
                    try
                    {
                        AsyncData asyncData = new AsyncData(context, hAsyncData);
                        if (completionHandler != null)
                            completionHandler(asyncData);
                    }
                    finally
                    {
                        // Released from inside SafeInvokeClientCode, after the handler, even when
                        // the handler throws.
                        context.DontKeepAlive(completionCallback);
                    }
                });
            };
            Context.KeepAlive(completionCallback);
            // Any error result is thrown; the callback then never runs, so the delegate is released here.
            try
            {
                EyeX.CommitSnapshotAsync(this, completionCallback, System.IntPtr.Zero).Validate();
            }
            catch
            {
                Context.DontKeepAlive(completionCallback);
                throw;
            }
        }

        /// <summary>
        /// Does not need a snapshot instance; the id is derived from the given name by the native
        /// side and read back as a string.
        /// </summary>
        public static string GenerateVirtualWindowId(string virtualWindowName)
        {
            return EyeXUtils.GetString((System.IntPtr strPtr, ref int stringSize) => EyeX.GenerateVirtualWindowId(virtualWindowName, strPtr, ref stringSize));
        }

        public Interactor CreateFreeFloatingVirtualWindow(Rect bounds, string id, bool nonoccluding)
        {
            IntPtr hInteractor;
            // The bool is passed as 1 or 0, and bounds go by reference as the interop signature
            // requires.
            EyeX.CreateFreeFloatingVirtualWindow(this, out hInteractor, ref bounds, id, Convert.ToInt32(nonoccluding)).Validate();
            return new Interactor(Context, hInteractor);
        }

        public Interactor CreateZLinkedVirtualWindow(Rect bounds, string id, string zlinkedWindowId, bool nonoccluding)
        {
            IntPtr hInteractor;
            EyeX.CreateZLinkedVirtualWindow(this, out hInteractor, ref bounds, id, zlinkedWindowId, Convert.ToInt32(nonoccluding)).Validate();
            return new Interactor(Context, hInteractor);
        }

        /// <summary>
        /// Bounds are copied before interactors; the source must implement ISnapshot or the cast
        /// throws.
        /// </summary>
        protected override void CopyContentFromManually(IInteractionObject sourceObject)
        {
            ISnapshot snapshot = (ISnapshot)sourceObject;
            CopyBounds(snapshot);
            CopyInteractors(snapshot);
        }

        private void CopyBounds(ISnapshot sourceObject)
        {
            if (sourceObject == null)
                throw new System.ArgumentNullException("sourceObject");

            IBounds sourceBounds = sourceObject.Bounds;
            if (sourceBounds != null)
            {
                // New bounds of the source's type are created here first, then filled from the
                // source; a source without bounds leaves this snapshot unchanged.
                Bounds destBounds = CreateBounds(sourceBounds.BoundsType);
                destBounds.CopyContentFrom(sourceBounds);  
            }
        }

        private void CopyInteractors(ISnapshot sourceObject)
        {
            if (sourceObject == null)
                throw new System.ArgumentNullException("sourceObject");

            // Each source interactor is recreated here with the same id, parent id and window id,
            // then its content is copied; a null entry throws, possibly after earlier interactors
            // were already added.
            foreach (IInteractor sourceInteractor in sourceObject.Interactors)
            {
                if (sourceInteractor == null)
                    throw new System.ArgumentException("ISnapshot.GetInteractors() returned an IInteractor with a null value. Remove IInteractor values that are null.");

                Interactor destInteractor = CreateInteractor(sourceInteractor.Id, sourceInteractor.ParentId, sourceInteractor.WindowId);
                destInteractor.CopyContentFrom(sourceInteractor);
            }
        }

        /// <summary>
        /// Task-based form of CommitAsync: the callback's async data is handed to
        /// CompleteAsyncOperation on the completion source.
        /// </summary>
        public Task CommitAsync()
        {
            return new TaskCompletionSource<InteractionObject>().Work(source =>
            {
                CommitAsync(asyncData => source.CompleteAsyncOperation(asyncData));
            });
        }

        //- timestamping
        public double Timestamp { get; private set; }

        //implementing ISnapshot
        IEnumerable<IInteractor> ISnapshot.Interactors { get { return Interactors; } }
        /// <summary>
        /// Explicit interface members return the same values as the public Interactors and Bounds.
        /// </summary>
        IBounds ISnapshot.Bounds { get { return Bounds; } }
    }
}
