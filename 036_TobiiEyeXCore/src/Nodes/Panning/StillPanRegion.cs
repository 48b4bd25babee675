/*
 * Defines a pan region that never moves. Both velocity factors are always zero and its base speed
 * is 0.0, yet it still requests continuous gaze data. Default is a shared instance with id
 * DefaultStillPanRegion, built from Foundation.Interactor.Default and the rectangle (-2000, -2000,
 * 4000, 4000).
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning {
    internal class StillPanRegion : PanRegionBase {
        public static readonly StillPanRegion Default = new StillPanRegion("DefaultStillPanRegion", Foundation.Interactor.Default,
            new Tobii.Tech.NETCommon.Mathematics.Rectangle(-2000, -2000, 4000, 4000));

        /// <summary>
        /// The base speed is fixed at 0.0, so callers supply only an id, an interactor and bounds.
        /// </summary>
        public StillPanRegion(string id, IInteractor interactor, Tobii.Tech.NETCommon.Mathematics.Rectangle bounds) : base(id, interactor, bounds, 0.0) {
        }

        public override bool NeedsContinousGazeData => true;

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForPosition(Tobii.Tech.NETCommon.Mathematics.Vector2 pos, PanInputMode inputMode) {
            return Tobii.Tech.NETCommon.Mathematics.Vector2.Zero;
        }

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForTime(double time, double lastTime, Tobii.Tech.NETCommon.Mathematics.Vector2 currentVelocity, Tobii.Tech.NETCommon.Mathematics.Vector2 pos, double aggregate, PanInputMode inputMode) {
            return Tobii.Tech.NETCommon.Mathematics.Vector2.Zero;
        }
    }
}
