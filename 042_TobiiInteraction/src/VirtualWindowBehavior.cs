using Tobii.Interaction.Client;

namespace Tobii.Interaction
{    
    /// <summary>
    /// Settings for a virtual window behavior; it raises no events, so it only fills snapshot
    /// parameters and a checksum.
    /// </summary>
    internal class VirtualWindowBehavior : IBehavior, IChecksummable
    {
        /// <summary>
        /// The checksum is cached until a setter clears the flag.
        /// </summary>
        private int _cachedChecksum = 17;
        private bool _hasCachedChecksum = false;

        private bool _nonOccluding;
        private bool _zLinkedToWindow;

        /// <summary>
        /// Instantiates a new VirtualWindowBehavior
        /// </summary>
        /// <param name="nonOccluding">If true activations on the behavior will pass underneath any windows that are above it.  If false activations will be blocked.</param>
        /// <param name="zLinkedToWindow">If true then the Behavior will inherit Z-Order from a provided HWND which will place it in the Windows Z-Order and any positioning changes
        /// to the window will be mirrored in the positioning of the behavior.  If false then the behavior's Z-Order will be fixed on the top of all windows (but below any zOccluding windows), and the behavior
        /// will pan around independently from the window position.</param>
        public VirtualWindowBehavior(bool nonOccluding, bool zLinkedToWindow)
        {
            this.NonOccluding = nonOccluding;
            this.ZLinkedToWindow = zLinkedToWindow;
        }

        /// <summary>
        /// If true activations on the behavior will pass underneath any windows that are above it.  If false activations will be blocked.
        /// </summary>
        public bool NonOccluding
        {
            get { return _nonOccluding; }
            set 
            {
                _nonOccluding = value;
                _hasCachedChecksum = false;
            }
        }

        /// <summary>
        /// If true then the Behavior will inherit Z-Order from a provided HWND which will place it in the Windows Z-Order and any positioning changes 
        /// to the window will be mirrored in the positioning of the behavior.
        /// If false then the behavior's Z-Order will be fixed on the top of all windows (but below any zOccluding windows), and the behavior 
        /// will pan around independently from the window position.
        /// </summary>
        public bool ZLinkedToWindow
        {
            get { return _zLinkedToWindow; }
            set 
            { 
                _zLinkedToWindow = value;
                _hasCachedChecksum = false;
            }
        }

        int IChecksummable.GetChecksum()
        {
            if (!_hasCachedChecksum)
            {
                // Booleans hash to 1 or 0, so each flag changes the result; e.g. both true adds 1
                // at each step after the type term.
                _cachedChecksum = 17 * 23 + ((IBehavior)this).BehaviorType.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + _nonOccluding.GetHashCode();
                _cachedChecksum = (_cachedChecksum * 23) + _zLinkedToWindow.GetHashCode();
                _hasCachedChecksum = true;
            }

            return _cachedChecksum;
        }

        /// <summary>
        /// The type of behavior
        /// </summary>
        Framework.BehaviorType IBehavior.BehaviorType
        {
            get { return Framework.BehaviorType.VirtualWindow; }
        }

        void IBehavior.PopulateSnapshotBehavior(Model.IBehavior targetBehavior)
        {
            // The native parameters take ints, so each flag becomes 1 or 0.
            VirtualWindowParams virtualWindowParams = new VirtualWindowParams
            {
                NonOccluding = _nonOccluding ? 1 : 0,
                ZLinkedToWindow = _zLinkedToWindow ? 1 : 0
            };

            targetBehavior.SetVirtualWindowBehaviorParams(ref virtualWindowParams);
        }

        void IBehavior.HandleEvent(string interactorId, Model.IBehavior eventBehavior)
        {
            // VirtualWindows do not currently have any events to handle.
        }

        bool IBehavior.IsEnabled
        {
            get { return true; }
        }        
    }
}
