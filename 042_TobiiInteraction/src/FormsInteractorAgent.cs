namespace Tobii.Interaction
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    /// <summary>
    /// <see cref="InteractorAgent"/> exposing <see cref="FormsInteractor"/>'s.
    /// </summary>
    internal class FormsInteractorAgent : ProviderInteractorAgent<InteractorRepository<FormsInteractor>>
    {
        private readonly UiThreadTaskRunner _uiThreadTaskRunner;

        public FormsInteractorAgent(string agentId) 
            : base(agentId, new InteractorRepository<FormsInteractor>(), null)
        {
            _uiThreadTaskRunner = new UiThreadTaskRunner(action =>
            {
                // Work is marshalled through the first open form. With no open forms the action is
                // never invoked.
                if (Application.OpenForms.Count > 0)
                {
                    Application.OpenForms[0].Invoke(action);
                }
            });
        }

        protected InteractorRepository<FormsInteractor> Repository { get { return Provider; } }

        /// <summary>
        /// Map a <see cref="FormsInteractor"/>with Id to the given <see cref="Control"/>. This allows event handling and gaze
        /// data for interactions.
        /// </summary>
        /// <param name="control">The control to refer to.</param>
        /// <returns>The interactor created.</returns>
        /// <seealso cref="AddInteractorsFor"/>
        public FormsInteractor AddInteractorFor(Control control)
        {
            // Only one interactor is allowed per control, because lookups by control return the
            // first match only.
            if (FindInteractorFor(control) != null)
            {
                throw new System.InvalidOperationException("Cannot add two interactors for the same control.");
            }

            var interactor = new FormsInteractor(control, InteractorAgentHelper.GenerateInteractorId());
            
            Repository.Add(interactor);

            return interactor;
        }

        /// <summary>
        /// Finds the <see cref="FormsInteractor"/> for the given <see cref="Control"/>
        /// </summary>
        /// <param name="control">Control to find.</param>
        /// <returns>The interactor created.</returns>
        /// <see cref="AddInteractorFor"/>
        public FormsInteractor FindInteractorFor(Control control)
        {
            // This is a linear scan that resolves the weak reference of every interactor;
            // collected controls resolve to null.
            return Repository.Find(_ => true)
                .Select(interactor => new { interactor, control = ExtractControl(interactor) })
                .Where(ic => ic.control == control)
                .Select(ic => ic.interactor)
                .FirstOrDefault();
        }

        /// <summary>
        /// Remove the <see cref="FormsInteractor"/> with Ids that is mapping to the <see cref="Control"/>.
        /// </summary>
        /// <param name="control">The control that's holding an attached interactor.</param>
        public void RemoveInteractorFor(Control control)
        {
            var key = FindInteractorFor(control);

            if (key != null)
            {
                Repository.Remove(key.Id);
            }
        }

        /// <summary>
        /// Remove the <see cref="FormsInteractor"/> with a given Id.
        /// </summary>
        /// <param name="id">The id of the interactor that we want removed.</param>
        public void RemoveInteractor(string id)
        {
            Repository.Remove(id);
        }

        /// <summary>
        /// Map a <see cref="FormsInteractor"/> with Id to the given <see cref="Control"/>. This allows event handling and gaze
        /// data for interactions.
        /// </summary>
        /// <param name="controls">The controls to map. Must not be empty.</param>
        /// <returns>All interactors.</returns>
        /// <seealso cref="AddInteractorFor"/>
        public IEnumerable<FormsInteractor> AddInteractorsFor(params Control[] controls)
        {
            // ToList runs the additions right away. A control in the list twice, or one already
            // mapped, throws part-way, and the controls before it stay added.
            return controls.Select(AddInteractorFor).ToList();
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Control")]
        public IEnumerable<FormsInteractor> FindInteractorsFor(params Control[] controls)
        {
            return controls.Select(FindInteractorFor).Where(interactor => interactor != null).ToList();
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Control")]
        public void RemoveInteractorsFor(params Control[] controls)
        {
            foreach (var control in controls)
            {
                RemoveInteractorFor(control);
            }
        }

        /// <summary>
        /// Find the <see cref="FormsInteractor"/> with a given Id.
        /// </summary>
        /// <param name="interactorId">The id of the interactor that we want to find.</param>
        public FormsInteractor FindInteractor(string interactorId)
        {
            IInteractor interactor;
            Repository.TryGet(interactorId, out interactor);
            // This returns null for an unknown id; an interactor of any other type would throw at
            // the cast.
            return (FormsInteractor)interactor;
        }

        /// <summary>
        /// Suspends update of interactor snapshots. Can be used to avoid potential issues with threading.
        /// </summary>
        public void Suspend()
        {
            SnapshotsSuspended = true;
        }

        /// <summary>
        /// Resume update of interactor snapshots. To be used in conjunction with <see cref="Suspend"/>.
        /// </summary>
        public void Resume()
        {
            SnapshotsSuspended = false;
        }

        public Control FindControl(string interactorId)
        {
            Control control = null;

            var interactor = FindInteractor(interactorId);

            if (interactor != null)
            {
                interactor.Control.TryGetTarget(out control);
            }

            return control;
        }

        public void BeginInvokeOnControl(string interactorId, System.Action<Control> action)
        {
            var control = FindControl(interactorId);

            if(control != null)
            {
                control.BeginInvoke(new System.Action(() => action(control)));
            }
        }

        protected override async Task PopulateSnapshotAsync(Snapshot snapshot, Query query, CancellationToken cancellationToken)
        {
            await _uiThreadTaskRunner.Run(() =>
            {
                // The order matters. Stale interactors go first, because removing them marks their
                // children dirty. The hierarchy is cleaned next, then bounds are measured for the
                // interactors that are left.
                RemoveStaleInteractors();
                CleanInteractors();
                UpdateInteractorBounds();
            },
            cancellationToken);

            // The base population runs after the UI-thread work, so the snapshot sees the current
            // bounds and hierarchy.
            await base.PopulateSnapshotAsync(snapshot, query, cancellationToken);
        }

        private static Control ExtractControl(FormsInteractor interactor)
        {
            Control control = null;
            interactor.Control.TryGetTarget(out control);
            return control;
        }

        private static void MarkChildrenAsDirty(FormsInteractor parent, FormsInteractor[] allInteractors)
        {
            foreach (var interactor in allInteractors.Where(data => data.ParentId == parent.Id))
            {
                interactor.HasDirtyHierarchy = true;
            }
        }

        internal void RemoveStaleInteractors()
        {
            var interactors = Repository.Find(_ => true).ToArray();
            foreach (var interactor in interactors)
            {
                Control control;
                if (!interactor.Control.TryGetTarget(out control) || control.IsDisposed)
                {
                    // Children of a removed interactor are marked dirty so that the next clean-up
                    // attaches them to their nearest remaining ancestor.
                    MarkChildrenAsDirty(interactor, interactors);
                    RemoveInteractor(interactor.Id);
                }
            }
        }

        private void CleanInteractors()
        {
            // Each dirty interactor is fixed in turn, skipping those an earlier fix already cleaned.
            // One that cannot be fixed stays dirty for the next snapshot, and the later ones are
            // still fixed.
            foreach (var interactor in Repository.Find(_ => true).Where(i => i.HasDirtyHierarchy).ToArray())
            {
                if (interactor.HasDirtyHierarchy)
                {
                    UpdateInteractorProperties(interactor);
                }
            }
        }

        private void UpdateInteractorBounds()
        {
            var dirtyInteractors = Repository.Find(_ => true).Where(descriptor => descriptor.HasDirtyBounds);
            foreach (var interactorDescriptor in dirtyInteractors)
            {
                interactorDescriptor.UpdateBounds();
            }
        }

        private bool UpdateInteractorProperties(FormsInteractor interactor)
        {
            Control control;
            if (interactor.Control.TryGetTarget(out control) && !control.IsDisposed)
            {
                var form = control.FindForm();
                if (form == null || form.IsDisposed)
                {
                    // bad control, should be removed
                    return false;
                }

                // The window id is the form handle read as an unsigned number, so a handle with
                // the high bit set still gives a positive decimal string.
                var rootWindowId = ((uint)form.Handle.ToInt32()).ToString();

                int z = 0;
                // The walk starts from the form, not from the control, so every interactor in that
                // form gets its parent and z order again.
                return UpdateInteractorProperties(form, "_RootId", ref z, rootWindowId);
            }

            return false;
        }

        private bool UpdateInteractorProperties(Control control, string parentId, ref int z, string windowId)
        {
            var key = FindInteractorFor(control);

            // fix all children
            if (key != null)
            {
                key.SetParentId(parentId);
                // Z counts up among siblings in reverse collection order, so the first control in
                // the Controls collection gets the highest z. Each interactor starts a new count
                // for its own children.
                key.SetZ(z++);
                key.SetWindowId(windowId);
                key.HasDirtyHierarchy = false;
                System.Console.WriteLine("cleaned modified or fixed parents: " + key.Id);

                int subZ = 0;
                foreach (var subControl in control.Controls.Cast<Control>().Reverse())
                {
                    UpdateInteractorProperties(subControl, key.Id, ref subZ, windowId);
                }

                return true;
            }

            // or find and fix children that belongs to the control's children
            {
                bool hasChanged = false;

                // A control without an interactor is passed through. Its children take the parent
                // id above it and share the caller's z counter, so they sort as siblings of that
                // level.
                foreach (var subControl in control.Controls.Cast<Control>().Reverse())
                {
                    hasChanged = UpdateInteractorProperties(subControl, parentId, ref z, windowId) || hasChanged;
                }

                return hasChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Repository.Clear();
            }

            base.Dispose(disposing);
        }
    }
}
