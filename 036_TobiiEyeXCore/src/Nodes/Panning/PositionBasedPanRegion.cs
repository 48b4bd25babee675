/*
 * Pans at a speed that depends on where the gaze falls inside the region. While input is
 * Accelerating, the supplied per-position function gives the velocity factor and the time factor
 * is (1,1). In any other input mode, both factors are zero.
 */
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning {
    internal class PositionBasedPanRegion : PanRegionBase {
        private readonly System.Func<Tobii.Tech.NETCommon.Mathematics.Vector2, Tobii.Tech.NETCommon.Mathematics.Vector2> _velocityFactorPerPosition;

        public PositionBasedPanRegion(string id, IInteractor interactor, Tobii.Tech.NETCommon.Mathematics.Rectangle bounds, double baseSpeed,
            System.Func<Tobii.Tech.NETCommon.Mathematics.Vector2, Tobii.Tech.NETCommon.Mathematics.Vector2> velocityFactorPerPosition) : base(id, interactor, bounds, baseSpeed) {
            _velocityFactorPerPosition = velocityFactorPerPosition;
        }

        /// <summary>
        /// Asks for continuous gaze data regardless of input mode.
        /// </summary>
        public override bool NeedsContinousGazeData => true;

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForPosition(Tobii.Tech.NETCommon.Mathematics.Vector2 pos, PanInputMode inputMode) {
            // Both conditions must hold. A point outside the bounds gives Vector2.Zero even while
            // accelerating, and the per-position function is not called for it.
            if ((inputMode == PanInputMode.Accelerating) && IsInsideBounds(pos)) {
                return _velocityFactorPerPosition(pos);
            }
            return Tobii.Tech.NETCommon.Mathematics.Vector2.Zero;
        }

        protected override Tobii.Tech.NETCommon.Mathematics.Vector2 GetVelocityFactorForTime(double time, double lastTime, Tobii.Tech.NETCommon.Mathematics.Vector2 currentVelocity, Tobii.Tech.NETCommon.Mathematics.Vector2 pos, double aggregate, PanInputMode inputMode) {
            if (inputMode == PanInputMode.Accelerating) {
                return new Tobii.Tech.NETCommon.Mathematics.Vector2(1, 1);
            }
            return Tobii.Tech.NETCommon.Mathematics.Vector2.Zero;
        }
    }
}
