/*
 * Defines named screen regions and exposes each one as a gaze interactor that can be activated or
 * highlighted. CreateDockRegions splits a screen rectangle into seven regions. Each region carries
 * a docking rect, a larger animation rect and a small highlight rect that often reaches past the
 * screen edge. A ScreenRegionInteractor uses the highlight rect as its bounds and carries a single
 * activatable behavior. It turns activation events into the activate and highlight callbacks
 * supplied by its owner and tracks its own FocusType.
 */
using System.Collections.Generic;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Client.Net;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Foundation;
using System;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Input;
using Tobii.EyeX.Interaction.Core.Extensions;

namespace Tobii.EyeX.Interaction.Core.ScreenRegionSelecting
{
	/// <summary>
	/// All four values are set once in the constructor and exposed only through private setters.
	/// </summary>
	public class ScreenRegion
	{
		/// <summary>
		/// The Bounds are defined relative to the top left corner of the screen
		/// </summary>
		public ScreenRegion(string name, Rect dockingBounds, Rect dockingAnimationBounds, Rect interactorHighlightBounds)
		{
			Name = name;

			DockingBounds = dockingBounds;

			DockingAnimationBounds = dockingAnimationBounds;

			InteractorHighlightBounds = interactorHighlightBounds;
		}

		public string Name { get; private set; }

		/// <summary>
		/// The Bounds are defined relative to the top left corner of the screen
		/// </summary>
		public Rect DockingBounds { get; private set; }

		/// <summary>
		/// The Bounds are defined relative to the top left corner of the screen
		/// </summary>
		public Rect DockingAnimationBounds { get; private set; }

		/// <summary>
		/// The Bounds are defined relative to the top left corner of the screen
		/// </summary>
		public Rect InteractorHighlightBounds { get; private set; }

		/// <summary>
		/// Worked example for a 1920x1080 screen at 0,0: each quadrant is 960x540,
		/// squareOverlapWidth is 480 and squareOverlapHeight is 270. Square 1's highlight rect is
		/// therefore (-480,-270,720,405), reaching off-screen above and to the left of the corner.
		/// Square 2's highlight starts at x 1680 and reaches 2400.
		/// </summary>
		public static ScreenRegion[] CreateDockRegions(Rect screenBounds)
		{
			// Left and right highlight strips are built from 15% of the width, which is 288 on a
			// 1920-wide screen.
			var overlapWidth = screenBounds.Width*0.15;

			var squareWidth = screenBounds.Width / 2;
			var squareHeight = screenBounds.Height / 2;
			var squareOverlapPercentage = 0.5;
			var squareOverlapWidth = squareWidth * squareOverlapPercentage;
			var squareOverlapHeight = squareHeight * squareOverlapPercentage;
			// This is negative for a screen at the origin, so the top-left highlight rects start
			// outside the screen bounds.
			var squareOverlapLeft = screenBounds.Left - squareOverlapWidth;
			var squareOverlapTop = screenBounds.Top - squareOverlapHeight;

			var square1Region = new ScreenRegion(
				"Square 1",

				// Dock region
				new Rect(screenBounds.Left, screenBounds.Top, squareWidth, squareHeight),

				// Animation region
				new Rect(screenBounds.Left-squareWidth, screenBounds.Top-squareHeight, squareWidth*2, squareHeight*2),

				// Interactor highlight region
				new Rect(squareOverlapLeft, squareOverlapTop, squareOverlapWidth*1.5, squareOverlapHeight*1.5));

			var square2Region = new ScreenRegion(
				"Square 2",

				// Dock region
				new Rect(screenBounds.Left + squareWidth, screenBounds.Top, squareWidth, squareHeight),

				// Animation region
				new Rect(screenBounds.Left + squareWidth, screenBounds.Top - squareHeight, squareWidth * 2, squareHeight * 2),

				// Interactor highlight region
				new Rect(screenBounds.Left + squareWidth + squareOverlapWidth*1.5, squareOverlapTop, squareOverlapWidth * 1.5, squareOverlapHeight * 1.5));

			var square3Region = new ScreenRegion(
				"Square 3",

				// Dock region
				new Rect(screenBounds.Left, screenBounds.Top + squareHeight, squareWidth, squareHeight),

				// Animation region
				new Rect(screenBounds.Left - squareWidth, screenBounds.Top + squareHeight, squareWidth * 2, squareHeight * 2),

				// Interactor highlight region
				new Rect(squareOverlapLeft, screenBounds.Top + squareHeight + squareOverlapHeight*1.5, squareOverlapWidth * 1.5, squareOverlapHeight * 1.5));

			var square4Region = new ScreenRegion(
				"Square 4",

				// Dock region
				new Rect(screenBounds.Left + squareWidth, screenBounds.Top + squareHeight, squareWidth, squareHeight),

				// Animation region
				new Rect(screenBounds.Left + squareWidth, screenBounds.Top + squareHeight, squareWidth * 2, squareHeight * 2),

				// Interactor highlight region
				new Rect(screenBounds.Left + squareWidth + squareOverlapWidth*1.5, screenBounds.Top + squareHeight + squareOverlapHeight*1.5, squareOverlapWidth * 1.5, squareOverlapHeight * 1.5));

			var leftRegion = new ScreenRegion(
				"Left",

				// Dock region
				new Rect(screenBounds.Left, screenBounds.Top, squareWidth, screenBounds.Height),

				// Animation region
				new Rect(screenBounds.Left - squareWidth, screenBounds.Top, squareWidth * 2, screenBounds.Height),

				// Interactor highlight region
				new Rect(screenBounds.Left - overlapWidth, screenBounds.Top + squareOverlapHeight, overlapWidth * 1.5, screenBounds.Height - 2 * squareOverlapHeight));

			// The Top dock rect spans the whole screen, not just the upper half. Its highlight is
			// a horizontally centered strip, 960 wide on a 1920 screen, starting 270 above the top
			// edge.
			var topRegion = new ScreenRegion(
				"Top",

				// Dock region
				new Rect(screenBounds.Left, screenBounds.Top, screenBounds.Width, screenBounds.Height),

				// Animation region
				new Rect(screenBounds.Left, screenBounds.Top - screenBounds.Height, screenBounds.Width, screenBounds.Height * 2),

				// Interactor highlight region
				new Rect(screenBounds.Left + squareOverlapWidth, squareOverlapTop, screenBounds.Width - squareOverlapWidth * 2, squareOverlapHeight * 1.5));

			// Right's highlight starts half a strip inside the right edge, covering 1776 to 2208
			// on a 1920 screen. Left's highlight starts a full strip outside the left edge,
			// covering -288 to 144.
			var rightRegion = new ScreenRegion(
				"Right",

				// Dock region
				new Rect(screenBounds.Right - squareWidth, screenBounds.Top, squareWidth, screenBounds.Height),

				// Animation region
				new Rect(screenBounds.Right - squareWidth, screenBounds.Top, squareWidth * 2, screenBounds.Height),

				// Interactor highlight region
				new Rect(screenBounds.Right - overlapWidth * 0.5, screenBounds.Top + squareOverlapHeight, overlapWidth * 1.5, screenBounds.Height - 2 * squareOverlapHeight));

			// The order is the edges (Top, Left, Right) followed by quadrants 1 to 4.
			return new[] { topRegion, leftRegion, rightRegion, square1Region, square2Region, square3Region, square4Region };
		}


	}

    [DebuggerDisplay("Id:{_id} ParentId:{_parentId} Bounds:{_bounds.ToRectangle()} Z:{Z}")]
    public class ScreenRegionInteractor : EventHandlingInteractorBase, IHighlightableInteractor
	{
		private readonly string _id;
		private readonly string _windowId;
		private readonly IBounds _bounds;
		private readonly Action<ScreenRegionInteractor> _activateCallback;
		private readonly Action<ScreenRegionInteractor, bool> _highlightCallback;
		private readonly double _z;
        private readonly List<IBehavior> _behaviors = new List<IBehavior>();

		public ScreenRegionInteractor(ScreenRegion screenRegion, string windowId, double z, Action<ScreenRegionInteractor> activateCallback, Action<ScreenRegionInteractor, bool> highlightCallback)
		{
			ScreenRegion = screenRegion;
			// Ids combine the window id and the region name, so two regions with the same name in
			// one window would share an id.
			_id = windowId + "/" + screenRegion.Name;
			_windowId = windowId;
			_z = z;
			_activateCallback = activateCallback;
			_highlightCallback = highlightCallback;
			// The highlight rect, not the docking rect, becomes this interactor's bounds.
			_bounds = Tobii.EyeX.Foundation.Bounds.CreateRectangular(screenRegion.InteractorHighlightBounds);

			// This is the only behavior, and its events reach OnActivationEvent through the
			// handler registered right after it.
			_behaviors.Add(ActivatableBehavior.Create(true, false));
			base.SetEventBehaviorHandler(BehaviorType.Activatable, OnActivationEvent);
		}

		public ScreenRegion ScreenRegion { get; private set; }
        
		/// <summary>
		/// Event types other than activation and activation-focus change fall through the switch
		/// and are ignored.
		/// </summary>
		void OnActivationEvent(IBehavior behavior)
		{
			var data = behavior.Data;
			var eventType = data.GetValue<ActivatableEventType>("ActivatableEventType");
			switch (eventType)
			{
				case ActivatableEventType.HasActivated:
					_activateCallback(this);
					break;
                case ActivatableEventType.HasChangedActivationFocus:
					var gotActivationFocus = data.GetValue<bool>("HasActivationFocus");
					var gotTentativeActivationFocus = data.GetValue<bool>("HasTentativeActivationFocus");
					// Tentative focus counts the same as full focus, so either one highlights the
					// region, and only losing both clears the highlight.
					if (gotTentativeActivationFocus || gotActivationFocus)
					{
						FocusType = FocusType.ActivationFocus;
						_highlightCallback(this, true);
					}
					else
					{
						FocusType = FocusType.NoFocus;
						_highlightCallback(this, false);
					}
					break;
			}
		}

	    /// <summary>
	    /// The interactor is always enabled and never deleted, and it is parented to a fixed root
	    /// id rather than to a window-specific parent.
	    /// </summary>
	    public override bool IsEnabled {
	        get { return true; }
	    }

	    public override bool IsDeleted {
	        get { return false; }
	    }

		public override string Id { get { return _id; } }

	    public override string ParentId {
	        get { return "_RootId"; }
	    }

		public override string WindowId { get { return _windowId; } }

		public override double Z {  get { return _z; } }

        public override IEnumerable<IBehavior> Behaviors { get { return _behaviors; } }

		public override IBounds Bounds { get { return _bounds; } }

		public Thickness HighlightMargin { get { return new Thickness(0);}}

		public FocusType FocusType { get; set; }

		/// <summary>
		/// Recomputed from the highlight bounds on each read, and since HighlightMargin is zero,
		/// nothing is added around it.
		/// </summary>
		public Tobii.Common.Mathematics.Rectangle HighlightBounds { get { return _bounds.ToRectangle().ToNewRectangle(); } }
	}

}
