/*
 * Abstract base for interactors with a fixed rectangular region and no visual; id, parent, window,
 * z-order and bounds are all set once in the constructor. The id joins the root window handle with
 * a counter shared by all instances. Subclasses add behaviors through ActualBehaviors, the same
 * list the public Behaviors property returns.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;
    using System.Globalization;
    using System.Windows;

    using System.Collections.Generic;

    using Tobii.Tech.NETCommon.Mathematics;

    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Client.Foundation;

    public abstract class InvisibleInteractor : EventHandlingInteractorBase
    {
        private readonly IntPtr _rootWindowHandle;
        private readonly string _parentId;
        private readonly int _z;

        private readonly string _id;
        private readonly IBounds _bounds;

        private readonly List<IBehavior> _behaviors = new List<IBehavior>();
        /// <summary>
        /// Static, so numbering continues across every InvisibleInteractor instance; the
        /// post-increment puts the value before adding one into the id.
        /// </summary>
        private static int _idCounter;

        protected InvisibleInteractor(IntPtr rootWindowHandle, string parentId, Rectangle bounds, int z)
        {
            _rootWindowHandle = rootWindowHandle;
            _parentId = parentId;
            _z = z;
            // Example: handle 1234 with counter 5 gives "1234/InvisibleInteractor/5"; the
            // invariant culture keeps the number's text independent of the thread's culture.
            _id = rootWindowHandle + "/InvisibleInteractor/" + _idCounter++.ToString(CultureInfo.InvariantCulture);
            _bounds = Tobii.EyeX.Foundation.Bounds.CreateRectangular((Rect)bounds);
        }

        /// <summary>Always true.</summary>
        public override bool IsEnabled
        {
            get { return true; }
        }

        public override string Id { get { return _id; } }
        public override string ParentId { get { return _parentId; } }
        /// <summary>
        /// The handle is formatted as its decimal value, the same text that begins Id.
        /// </summary>
        public override string WindowId { get { return _rootWindowHandle.ToString(); } }
        public override double Z { get { return _z; } }
        public override IBounds Bounds { get { return _bounds; } }

        public override IEnumerable<IBehavior> Behaviors { get { return _behaviors; } }
        protected List<IBehavior> ActualBehaviors { get { return _behaviors; } }
    }
}
