using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Tobii.EyeX.Model;


namespace Tobii.EyeX
{

    /// <summary>
    /// An interactor agent that can register fixation interactors on WinForms Controls. The Controls don't need any
    /// specific setup or changes to work with Tobii EyeX.
    /// </summary>
    public class FormsInteractorAgent : ProviderInteractorAgent<InteractorRepository<FormsInteractor>>
    {
        /// <summary>
        /// Runs the per-snapshot maintenance on the UI thread, since Control members may only be
        /// touched there.
        /// </summary>
        private readonly UiThreadTaskRunner _uiThreadTaskRunner;

        /// <summary>
        /// Constructs a new interactor agent.
        /// The interactor agent will use the first open form when trying to re-dispatch interactor queries to
        /// the UI thread. If you wish a specific form to be used for synchronization you must handle anything related
        /// to FormsInteractorAgent outside of the first form in your Application.OpenForms list.
        /// </summary>
        /// <param name="agentId">
        /// A unique ID that identifies the agent. The same ID is used in <see cref="Behavior" />s. To avoid collisions
        /// it is recommended that the whole ID is a random GUID.
        /// </param>
        public FormsInteractorAgent(string agentId)
            : base(agentId, new InteractorRepository<FormsInteractor>())
        {
            _uiThreadTaskRunner = new UiThreadTaskRunner(action =>
            {
                // Marshals through the first open form; with no forms open the action is not run
                // at all.
                if (Application.OpenForms.Count > 0)
                    Application.OpenForms[0].Invoke(action);
            });
        }

        /// <summary>
        /// Gets the internal interactor repository. If needed, operations on this repository are dispatched to the UI
        /// thread by the repository implementation itself.
        /// </summary>
        protected InteractorRepository<FormsInteractor> Repository
        {
            get { return Provider; }
        }

        /// <summary>
        /// Adds an interactor for a Control.
        /// 
        /// Each Control should be extended with only one interactor.
        /// There is no difference between using AddInteractorFor to add interactors for existing
        /// controls and adding interactors for controls as they are added and removed from
        /// a form. The FormsInteractorAgent tries to achieve that all <b>always visible</b> controls
        /// will get an interactor, and that when the control is removed from the form, the
        /// interactor will also be removed.
        /// </summary>
        /// <param name="control">The control for witch to add an interactor.</param>
        /// <returns>The new interactor.</returns>
        public FormsInteractor AddInteractorFor(Control control)
        {
            // Lookup is a linear scan by reference, so adding many controls costs quadratic time
            // overall.
            if (FindInteractorFor(control) != null)
                throw new InvalidOperationException("Cannot add two interactors for the same control.");
            FormsInteractor item = new FormsInteractor(control, InteractorAgentHelper.GenerateInteractorId());
            Repository.Add(item);
            return item;
        }

        /// <summary>
        /// Finds the interactor for a certain control.
        /// This is useful for finding the ID that has been assigned to an interactor. The returned interactor is
        /// read-only and should not be changed from any thread!
        /// </summary>
        /// <param name="control">The control for which to find an interactor.</param>
        /// <returns>
        /// The interactor of the requested control, or null if there is no interactor has
        /// registered the requested control.
        /// </returns>
        public FormsInteractor FindInteractorFor(Control control)
        {
            // Matches by reference identity; interactors whose control was collected yield null
            // and never match a non-null control.
            return Repository.Find(_ => true)
                .Select(interactor => new {interactor, control = ExtractControl(interactor)})
                .Where(ic => object.ReferenceEquals(ic.control, control))
                .Select(ic => ic.interactor)
                .FirstOrDefault();
        }

        /// <summary>
        /// Removes the interactor that has registered a certain control.
        /// This method is useful for removing interactors if you prefer to track the controls in other means than
        /// letting the FormsInteractorAgent track them.
        /// </summary>
        public void RemoveInteractorFor(Control control)
        {
            FormsInteractor descriptor = FindInteractorFor(control);
            if (descriptor != null)
                Repository.Remove(descriptor.Id);
        }

        /// <summary>
        /// Removes an interactor with a certain ID.
        /// This method is useful for removing interactors if you prefer to track the controls in other means than
        /// letting the FormsInteractorAgent track them.
        /// </summary>
        /// <param name="id">The ID of the interactor to remove.</param>
        public void RemoveInteractor(string id)
        {
            Repository.Remove(id);
        }

        /// <summary>
        /// Adds interactors for a range of controls.
        /// </summary>
        /// <param name="controls">The controls for which to find interactors.</param>
        /// <returns>The newly created interactors.</returns>
        public IEnumerable<FormsInteractor> AddInteractorsFor(params Control[] controls)
        {
            return controls.Select(AddInteractorFor).ToList();
        }

        /// <summary>
        /// Finds the interactors for a range of controls.
        /// This is useful for finding the IDs that have been assigned to interactors. The returned interactors are
        /// read-only and should not be changed from any thread!
        /// </summary>
        /// <param name="controls">The controls for which to find interactors.</param>
        /// <returns>
        /// The interactors of the controls, omitting any controls that doesn't have an interactor.
        /// </returns>
        public IEnumerable<FormsInteractor> FindInteractorsFor(params Control[] controls)
        {
            return controls.Select(FindInteractorFor).Where(interactor => interactor != null).ToList();
        }

        /// <summary>
        /// Removes the interactors that have registered a certain control.
        /// This method is useful for removing interactors if you prefer to track the controls in other means than
        /// letting the FormsInteractorAgent track them.
        /// </summary>
        /// <param name="controls">The controls whose interactors to remove.</param>
        public void RemoveInteractorsFor(params Control[] controls)
        {
            foreach (var control in controls)
                RemoveInteractorFor(control);
        }

        /// <summary>
        /// Finds an existing interactor for a certain interactor ID.
        /// </summary>
        /// <param name="interactorId">The interactor ID to look for.</param>
        /// <returns>The corresponding interactor, or null if the interactor doesn't exist.</returns>
        public FormsInteractor FindInteractor(string interactorId)
        {
            IInteractor interactor;
            Repository.TryGet(interactorId, out interactor);
            // Throws InvalidCastException if the repository ever holds a non-FormsInteractor under
            // this ID.
            return (FormsInteractor) interactor;
        }

        /// <summary>
        /// Stops the interactor agent from sending data snapshots to the Engine.
        /// You can resume snapshot sending by calling the <see cref="Resume" />-method.
        /// </summary>
        public void Suspend()
        {
            SnapshotsSuspended = true;
        }

        /// <summary>
        /// Resumes snapshot sending that has previously been stopped using <see cref="Suspend" />.
        /// </summary>
        public void Resume()
        {
            SnapshotsSuspended = false;
        }

        /// <summary>
        /// Finds the control associated with a certain interactor.
        /// </summary>
        /// <param name="interactorId">The interactor ID of the interactor for which to find the control.</param>
        /// <returns>The control, or null if there is no matching interactor.</returns>
        public Control FindControl(string interactorId)
        {
            Control control = null;
            FormsInteractor interactor = FindInteractor(interactorId);
            if (interactor != null)
                interactor.Control.TryGetTarget(out control);
            return control;
        }

        /// <summary>
        /// Allows you to invoke an action on the UI thread associated with a control.
        /// </summary>
        /// <param name="interactorId">The ID of the interactor whose Control should be used for UI invocation.</param>
        /// <param name="action">The action to invoke.</param>
        public void BeginInvokeOnControl(string interactorId, Action<Control> action)
        {
            var control = FindControl(interactorId);
            if (control != null)
                control.BeginInvoke(new Action(() => action(control)));
        }

        protected override async Task PopulateSnapshotAsync(Snapshot snapshot, Query query,
            CancellationToken cancellationToken)
        {
            // Stale removal must come first so children of removed controls are marked dirty, then
            // hierarchy is fixed, then bounds are read for the final parent set.
            await _uiThreadTaskRunner.Run(() =>
            {
                RemoveStaleInteractors();
                CleanInteractors();
                UpdateInteractorBounds();
            }, cancellationToken);
            await base.PopulateSnapshotAsync(snapshot, query, cancellationToken);
        }

        static Control ExtractControl(FormsInteractor interactor)
        {
            Control control = null;
            interactor.Control.TryGetTarget(out control);
            return control;
        }

        static void MarkChildrenAsDirty(FormsInteractor parent, FormsInteractor[] allInteractors)
        {
            // Only direct children are marked; deeper descendants are reached when the child is
            // recomputed recursively from its form.
            foreach (FormsInteractor data in allInteractors.Where(data => data.ParentId == parent.Id))
                data.HasDirtyHierarchy = true;
        }

        internal void RemoveStaleInteractors()
        {
            FormsInteractor[] all = Repository.Find(_ => true).ToArray();
            foreach (FormsInteractor interactor in all)
            {
                Control control;
                if (!interactor.Control.TryGetTarget(out control) || control.IsDisposed)
                {
                    // Mark all children as dirty
                    MarkChildrenAsDirty(interactor, all);
                    // Removed inside the loop over a copied array, so the repository is not
                    // enumerated while changing.
                    RemoveInteractor(interactor.Id);
                }
            }
        }

        private void CleanInteractors()
        {
            // Handles each dirty interactor in turn, skipping those already cleaned by an earlier
            // pass, since one pass usually cleans a whole form subtree.
            foreach (FormsInteractor dirtyInteractor in
                Repository.Find(_ => true).Where(interactor => interactor.HasDirtyHierarchy).ToArray())
            {
                // An interactor that cannot be cleaned (no form, or disposed) stays dirty for the
                // next snapshot, while later dirty interactors are still handled.
                if (dirtyInteractor.HasDirtyHierarchy)
                    UpdateInteractorProperties(dirtyInteractor);
            }
        }

        private void UpdateInteractorBounds()
        {
            foreach (FormsInteractor data in Repository.Find(_ => true).Where(descriptor => descriptor.HasDirtyBounds))
                data.UpdateBounds();
        }

        bool UpdateInteractorProperties(FormsInteractor interactor)
        {
            Control control;
            if (interactor.Control.TryGetTarget(out control) && !control.IsDisposed)
            {
                Form form = control.FindForm();
                if (form == null || form.IsDisposed)
                    return false;
                // The form's window handle, as a decimal string, is the window ID; reading Handle
                // creates it if it does not exist yet.
                string windowId = form.Handle.ToString();
                int z = 0;
                // The walk starts at the form, so its children's parent is the root unless the
                // form itself has an interactor.
                return UpdateInteractorProperties(form, "_RootId", ref z, windowId);
            }
            return false;
        }

        /// <summary>
        /// Walks the control tree. Controls without an interactor are skipped, so their descendants
        /// attach to the nearest ancestor with one. Returns true if any interactor was set.
        /// </summary>
        bool UpdateInteractorProperties(Control control, string parentId, ref int z, string windowId)
        {
            FormsInteractor interactor = FindInteractorFor(control);
            if (interactor != null)
            {
                interactor.SetParentId(parentId);
                // Z increases in reverse child order among siblings sharing a parent interactor;
                // the last control in Controls gets 0. Each interactor starts a fresh Z count for
                // its own children.
                interactor.SetZ(z++);
                interactor.SetWindowId(windowId);
                // This also re-evaluates the control's enclosing form inside FormsInteractor.
                interactor.HasDirtyHierarchy = false;
                Console.WriteLine("cleaned modified or fixed parents: " + interactor.Id);
                int subZ = 0;
                foreach (Control subControl in control.Controls.Cast<Control>().Reverse())
                {
                    UpdateInteractorProperties(subControl, interactor.Id, ref subZ, windowId);
                }
                return true;
            }

            bool updated = false;
            foreach (Control subControl in control.Controls.Cast<Control>().Reverse())
                updated = UpdateInteractorProperties(subControl, parentId, ref z, windowId) || updated;
            return updated;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Repository.Clear();
            base.Dispose(disposing);
        }

    }

}
