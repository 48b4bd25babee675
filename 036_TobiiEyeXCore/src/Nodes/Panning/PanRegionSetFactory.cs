/*
 * Builds the sets of pan regions that turn a gaze point inside an interactor into a pan speed or
 * step, from tuning constants and per-profile settings held in an IStateBag. SetConstantsFromState
 * has to run before any region is built, because every static constant below stays 0 until then.
 * GetAppropriatePanRegions is the entry point: it picks a radial region or asks
 * UniversalBoundsCalculator for per-direction rectangles, then builds a momentum, step, dwell-step
 * or position-based region for each one. Each region gets lambdas that map a gaze position to a
 * direction vector, and DelimitDirectionVec strips any component that points toward a direction
 * the caller has not made available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Gx.Engine;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    static class PanRegionSetFactory
    {
        /// <summary>
        /// Shared tuning constants for every region this class builds. They hold 0 until
        /// SetConstantsFromState fills them, and the region lambdas read them when they run, so a
        /// later reload also changes regions that already exist.
        /// </summary>
        static double BaseSpeed;
        static double MinPanZoneBreadthMm;
        static double MaxPanZoneBreadthMm;
        static double BufferBreadthMm;
        static double MomentumBaseSpeed;
        static double MomentumSpeedOffset;
        static double MomentumSpeedCoefficient;
        static double MomentumSizeOffset;
        static double AccelerationTimeMs;
        static double DecelerationTimeMs;
        static double AccelerationCutOff;
        static double DecelerationCutOff;
        static double MomentumStartingSpeed;
        static double DwellTimeForStepMs;
        static double DwellStepLengthMarginMm;
        static double MinimumDwellInteractorBreadthMm;
        static double RadialHandsFreeDeadZoneRadiusMm;
        static double RadialTriggeredDeadZoneRadiusMm;
        static double FixedStepSizeFraction;
        static double ExtraStepMarginMm;
        static double MinStepMarginMm;
        public static double StepDurationBaseMs;
        public static double StepDurationCoefficient;

        public static void SetConstantsFromState(IStateBag panningState)
        {
            // Every constant sits under the same prefix, so the lambda only adds the key name.
            Func<object, double> getConstantFromState = key => panningState.GetValue<double>($"global.panning.constants.{key}");
            BaseSpeed = getConstantFromState("BaseSpeed");
            MinPanZoneBreadthMm = getConstantFromState("MinPanZoneBreadthMm");
            MaxPanZoneBreadthMm = getConstantFromState("MaxPanZoneBreadthMm");
            BufferBreadthMm = getConstantFromState("BufferBreadthMm");
            MomentumBaseSpeed = getConstantFromState("MomentumBaseSpeed");
            MomentumSpeedOffset = getConstantFromState("MomentumSpeedOffset");
            MomentumSpeedCoefficient = getConstantFromState("MomentumSpeedCoefficient");
            MomentumSizeOffset = getConstantFromState("MomentumSizeOffset");
            AccelerationTimeMs = getConstantFromState("AccelerationTimeMs");
            DecelerationTimeMs = getConstantFromState("DecelerationTimeMs");
            AccelerationCutOff = getConstantFromState("AccelerationCutOff");
            DecelerationCutOff = getConstantFromState("DecelerationCutOff");
            MomentumStartingSpeed = getConstantFromState("MomentumStartingSpeed");
            ExtraStepMarginMm = getConstantFromState("ExtraStepMarginMm");
            MinStepMarginMm = getConstantFromState("MinStepMarginMm");
            DwellTimeForStepMs = getConstantFromState("DwellTimeForStepMs");
            DwellStepLengthMarginMm = getConstantFromState("DwellStepLengthMarginMm");
            // Derived rather than read, so it must come after MinStepMarginMm and
            // DwellStepLengthMarginMm are loaded. For example, a margin of 5 and a dwell margin of
            // 10 give 2 * 5 + 10 = 20.
            MinimumDwellInteractorBreadthMm = 2 * MinStepMarginMm + DwellStepLengthMarginMm;
            RadialHandsFreeDeadZoneRadiusMm = getConstantFromState("RadialHandsFreeDeadZoneRadiusMm");
            RadialTriggeredDeadZoneRadiusMm = getConstantFromState("RadialTriggeredDeadZoneRadiusMm");
            FixedStepSizeFraction = getConstantFromState("FixedStepSizeFraction");
            StepDurationBaseMs = getConstantFromState("StepDurationBaseMs");
            StepDurationCoefficient = getConstantFromState("StepDurationCoefficient");
        }

        /// <summary>
        /// Writes back the same keys that SetConstantsFromState reads, except the derived
        /// MinimumDwellInteractorBreadthMm, which is rebuilt on the next load.
        /// </summary>
        public static void SetConstantsToState(IStateBag panningState)
        {
            panningState.SetValue("global.panning.constants.BaseSpeed", BaseSpeed);
            panningState.SetValue("global.panning.constants.MinPanZoneBreadthMm", MinPanZoneBreadthMm);
            panningState.SetValue("global.panning.constants.MaxPanZoneBreadthMm", MaxPanZoneBreadthMm);
            panningState.SetValue("global.panning.constants.BufferBreadthMm", BufferBreadthMm);
            panningState.SetValue("global.panning.constants.MomentumBaseSpeed", MomentumBaseSpeed);
            panningState.SetValue("global.panning.constants.MomentumSpeedOffset", MomentumSpeedOffset);
            panningState.SetValue("global.panning.constants.MomentumSpeedCoefficient", MomentumSpeedCoefficient);
            panningState.SetValue("global.panning.constants.MomentumSizeOffset", MomentumSizeOffset);
            panningState.SetValue("global.panning.constants.AccelerationTimeMs", AccelerationTimeMs);
            panningState.SetValue("global.panning.constants.DecelerationTimeMs", DecelerationTimeMs);
            panningState.SetValue("global.panning.constants.AccelerationCutOff", AccelerationCutOff);
            panningState.SetValue("global.panning.constants.DecelerationCutOff", DecelerationCutOff);
            panningState.SetValue("global.panning.constants.MomentumStartingSpeed", MomentumStartingSpeed);
            panningState.SetValue("global.panning.constants.DwellTimeForStepMs", DwellTimeForStepMs);
            panningState.SetValue("global.panning.constants.DwellStepLengthMarginMm", DwellStepLengthMarginMm);
            panningState.SetValue("global.panning.constants.RadialHandsFreeDeadZoneRadiusMm", RadialHandsFreeDeadZoneRadiusMm);
            panningState.SetValue("global.panning.constants.RadialTriggeredDeadZoneRadiusMm", RadialTriggeredDeadZoneRadiusMm);
            panningState.SetValue("global.panning.constants.FixedStepSizeFraction", FixedStepSizeFraction);
            panningState.SetValue("global.panning.constants.ExtraStepMarginMm", ExtraStepMarginMm);
            panningState.SetValue("global.panning.constants.MinStepMarginMm", MinStepMarginMm);
            panningState.SetValue("global.panning.constants.StepDurationBaseMs", StepDurationBaseMs);
            panningState.SetValue("global.panning.constants.StepDurationCoefficient", StepDurationCoefficient);
        }

        /// <summary>
        /// Y grows downward here, so Up is (0, -1) and Down is (0, 1).
        /// </summary>
        static readonly Dictionary<PanDirection, Vector2> PanDirectionUnitVectors = new Dictionary<PanDirection, Vector2>
        {
            { PanDirection.Right, new Vector2(1, 0) },
            { PanDirection.Left, new Vector2(-1, 0) },
            { PanDirection.Up, new Vector2(0, -1) },
            { PanDirection.Down, new Vector2(0, 1) }
        };

        /// <summary>
        /// Clears each axis whose sign points toward a direction missing from the flags. A zero
        /// component takes the Right or Down branch, but clearing a zero changes nothing. With only
        /// Left allowed, (-0.3, 0.2) becomes (-0.3, 0).
        /// </summary>
        static Vector2 DelimitDirectionVec(Vector2 vec, PanDirections panDirectionsAvailable)
        {
            if (vec.X < 0)
            {
                if ((panDirectionsAvailable & PanDirections.Left) == 0)
                {
                    vec.X = 0;
                }
            }
            else
            {
                if ((panDirectionsAvailable & PanDirections.Right) == 0)
                {
                    vec.X = 0;
                }
            }

            if (vec.Y < 0)
            {
                if ((panDirectionsAvailable & PanDirections.Up) == 0)
                {
                    vec.Y = 0;
                }
            }
            else
            {
                if ((panDirectionsAvailable & PanDirections.Down) == 0)
                {
                    vec.Y = 0;
                }
            }

            return vec;
        }

        /// <summary>
        /// Distance from the gaze point to the edge the step heads for, as the adaptive step
        /// measures it; it sets the step duration. Any other direction, such as Middle, gives 0,
        /// so those steps last only StepDurationBaseMs.
        /// </summary>
        static double GetStepLength(PanDirection forPanDirection, Rectangle panAreaBounds, Vector2 v)
        {
            switch (forPanDirection)
            {
                case PanDirection.Up:
                    return Math.Abs(v.Y - panAreaBounds.Top);
                case PanDirection.Down:
                    return Math.Abs(v.Y - panAreaBounds.Bottom);
                case PanDirection.Right:
                    return Math.Abs(v.X - panAreaBounds.Right);
                case PanDirection.Left:
                    return Math.Abs(v.X - panAreaBounds.Left);
            }

            return 0;
        }

        static IPanRegion GetDwellStepRegion(Rectangle regionBounds, PanDirection forPanDirection, Rectangle panAreaBounds, IInteractor interactor, PanDirections panDirectionsAvailable)
        {
            var stepLength = 0d;
            // The breadth runs along the pan axis: Up and Down use the pan area height, and Left
            // and Right use its width.
            var interactorBreadthMm = (forPanDirection == PanDirection.Up || forPanDirection == PanDirection.Down) ? panAreaBounds.Height : panAreaBounds.Width;
            // At or below the minimum breadth, stepLength stays 0, so the region yields a zero
            // step vector.
            if (interactorBreadthMm > MinimumDwellInteractorBreadthMm)
            {
                // The step is a fraction of the breadth that leaves out the dwell margin. A
                // breadth of 300 with a margin of 10 gives (300 - 10) / 300 ≈ 0.967.
                stepLength = (interactorBreadthMm - DwellStepLengthMarginMm) / interactorBreadthMm;
            }

            // Same region type as the immediate step, but it passes DwellTimeForStepMs where the
            // immediate step passes 0. Its step vector ignores the gaze position and is fixed once
            // the region is built.
            return new PositionBasedStepPanRegion($"dwellStep{forPanDirection}", interactor, regionBounds, interactorBreadthMm, DwellTimeForStepMs,  // name, interactor, bounds
                v => GetStepDuration(GetStepLength(forPanDirection, panAreaBounds, v)),                                                                // duration function
                v => DelimitDirectionVec(PanDirectionUnitVectors[forPanDirection] * stepLength, panDirectionsAvailable));                              // step direction
        }

        static IPanRegion GetImmediateStepRegion(Rectangle regionBounds, PanDirection forPanDirection, bool adaptive, Rectangle panAreaBounds, IInteractor interactor, PanDirections panDirectionsAvailable)
        {
            // Adaptive steps depend on where the gaze sits, through
            // PanDirectionAdaptiveStepFunctions. Fixed steps are the unit vector scaled by
            // FixedStepSizeFraction.
            var interactorBreadthMm = (forPanDirection == PanDirection.Up || forPanDirection == PanDirection.Down) ? panAreaBounds.Height : panAreaBounds.Width;
            return new PositionBasedStepPanRegion($"step{forPanDirection}", interactor, regionBounds, interactorBreadthMm, 0,                                                      // name, interactor, bounds, duration
                v => GetStepDuration(GetStepLength(forPanDirection, panAreaBounds, v)),                                                                               // duration function
                v => DelimitDirectionVec(adaptive ? PanDirectionAdaptiveStepFunctions[forPanDirection](v, panAreaBounds) : PanDirectionUnitVectors[forPanDirection] * FixedStepSizeFraction, panDirectionsAvailable)); // step direction
        }

        /// <summary>
        /// Speed grows with the log of the breadth. If size plus MomentumSizeOffset is 0 or below,
        /// Math.Log returns -Infinity or NaN, and that value becomes the speed.
        /// </summary>
        static double AdaptiveMomentumSpeed(double size)
        {
            size += MomentumSizeOffset;
            return MomentumBaseSpeed + MomentumSpeedOffset + MomentumSpeedCoefficient * Math.Log(size);
        }

        static IPanRegion GetMomentumRegion(Rectangle regionBounds, PanDirection forPanDirection, Rectangle panAreaBounds, IInteractor interactor, PanDirections panDirectionsAvailable)
        {
            // The ternary is written the other way round from the step builders, but the result is
            // the same: width for Left and Right, height for Up and Down.
            var interactorBreadthMm = (forPanDirection == PanDirection.Left || forPanDirection == PanDirection.Right) ? panAreaBounds.Width : panAreaBounds.Height;
            return new MomentumPanRegion($"momentum{forPanDirection}", interactor, regionBounds,
                AdaptiveMomentumSpeed(interactorBreadthMm),
                AccelerationTimeMs, DecelerationTimeMs, AccelerationCutOff, DecelerationCutOff, MomentumStartingSpeed,
                v => DelimitDirectionVec(PanDirectionUnitVectors[forPanDirection], panDirectionsAvailable));
        }

        /// <summary>
        /// Step fraction measured from the gaze to the edge the step heads for, less
        /// MinStepMarginMm, over the pan area size. With X = 0, Width = 300, pos.X = 280 and a
        /// margin of 5, Right gives (300 - 280 - 5) / 300 = 0.05. Left with pos.X = 20 gives (0 -
        /// 20 + 5) / 300 = -0.05. It is a field, but it is only read inside lambdas, so its place
        /// after GetImmediateStepRegion does not matter.
        /// </summary>
        static readonly Dictionary<PanDirection, Func<Vector2, Rectangle, Vector2>> PanDirectionAdaptiveStepFunctions =
            new Dictionary<PanDirection, Func<Vector2, Rectangle, Vector2>>
            {
                { PanDirection.Right, (pos, panAreaBounds) => new Vector2((panAreaBounds.X + panAreaBounds.Width - pos.X - MinStepMarginMm) / panAreaBounds.Width, 0) },
                { PanDirection.Left, (pos, panAreaBounds) => new Vector2((panAreaBounds.X - pos.X + MinStepMarginMm) / panAreaBounds.Width, 0) },
                { PanDirection.Up, (pos, panAreaBounds) => new Vector2(0, (panAreaBounds.Y - pos.Y + MinStepMarginMm) / panAreaBounds.Height) },
                { PanDirection.Down, (pos, panAreaBounds) => new Vector2(0, (panAreaBounds.Y + panAreaBounds.Height - pos.Y - MinStepMarginMm) / panAreaBounds.Height) },
            };

        /// <summary>
        /// Each direction clamps a distance into [0, size], takes t = distance / size and maps it
        /// to (e^(k*t) - 1) / (e^k - 1). The result runs from 0 at t = 0 to 1 at t = 1, and the
        /// sign is set per direction. The distance for Right is measured from the right edge, so
        /// the speed is 0 there. With k = 2 and t = 0.5, the speed is (e - 1) / (e^2 - 1) ≈ 0.269.
        /// A k of 0 would divide by zero.
        /// </summary>
        static readonly Dictionary<PanDirection, Func<Vector2, Rectangle, double, Vector2>> PanDirectionPositionBasedSpeedFunctions =
            new Dictionary<PanDirection, Func<Vector2, Rectangle, double, Vector2>>
            {
                {
                    PanDirection.Right,
                    (pos, panAreaBounds, exponential) => new Vector2((MathHelper.Exp(exponential * MathHelper.Clamp(panAreaBounds.X + panAreaBounds.Width - pos.X, 0, panAreaBounds.Width) / panAreaBounds.Width) - 1) / (Math.Exp(exponential) - 1), 0)
                },
                {
                    PanDirection.Left,
                    (pos, panAreaBounds, exponential) => new Vector2(-(MathHelper.Exp(exponential * MathHelper.Clamp(pos.X - panAreaBounds.X, 0, panAreaBounds.Width) / panAreaBounds.Width) - 1) / (Math.Exp(exponential) - 1), 0)
                },
                {
                    PanDirection.Up,
                    (pos, panAreaBounds, exponential) => new Vector2(0, -(MathHelper.Exp(exponential * MathHelper.Clamp(pos.Y - panAreaBounds.Y, 0, panAreaBounds.Height) / panAreaBounds.Height) - 1) / (Math.Exp(exponential) - 1))
                },
                {
                    PanDirection.Down,
                    (pos, panAreaBounds, exponential) => new Vector2(0, (MathHelper.Exp(exponential * MathHelper.Clamp(panAreaBounds.Y + panAreaBounds.Height - pos.Y, 0, panAreaBounds.Height) / panAreaBounds.Height) - 1) / (Math.Exp(exponential) - 1))
                },
            };

        static IPanRegion GetPositionBasedRegion(Rectangle regionBounds, PanDirection forPanDirection, double exponential, IInteractor interactor, PanDirections panDirectionsAvailable)
        {
            // The speed curve is measured against this region's own rectangle rather than the
            // whole pan area. BaseSpeed scales the resulting 0–1 vector.
            return new PositionBasedPanRegion($"positionBased{forPanDirection}", interactor, regionBounds,
              BaseSpeed, v => DelimitDirectionVec(PanDirectionPositionBasedSpeedFunctions[forPanDirection](v, regionBounds, exponential), panDirectionsAvailable));
        }

        static IPanRegion GetRadialContinuousRegion(Rectangle bounds, IInteractor interactor, double deadZoneRadius, PanDirections panDirectionsAvailable)
        {
            // The region is the bounds grown by BufferBreadthMm on every side, so a gaze point a
            // little outside the bounds still counts.
            return new PositionBasedPanRegion("radialContinuous", interactor, new Rectangle(bounds.X - BufferBreadthMm, bounds.Y - BufferBreadthMm,
                                                bounds.Width + BufferBreadthMm * 2, bounds.Height + BufferBreadthMm * 2), BaseSpeed,
                v =>
                {
                    // The vector points from the gaze toward the center, so the pan runs opposite
                    // the gaze offset.
                    var contained = -(v - bounds.Center);
                    var containedLength = contained.Length();
                    if (containedLength < deadZoneRadius)
                    {
                        return Vector2.Zero;
                    }

                    var containedDirVec = contained;
                    containedDirVec.Normalize();

                    // The ratio of |x| to |y| for the direction is compared with width over height
                    // to find which side of the bounds the ray from the center leaves through. A
                    // zero Y gives an infinite ratio, which picks the first branch.
                    var innerBoundsBoundIntersect = MathHelper.Abs(containedDirVec.X) / MathHelper.Abs(containedDirVec.Y);
                    var innerBoundsBoundIntersectSlope = bounds.Width / bounds.Height;

                    // Only the length of this point is used, which is the distance from the center
                    // to the edge along the direction. Take 400 by 200 bounds and direction (-1,
                    // 0): the ratio is infinite, which is more than 2, so the point is (200, 0)
                    // and its length is 200.
                    Vector2 perimeterPoint = innerBoundsBoundIntersect > innerBoundsBoundIntersectSlope ?
                                        new Vector2(bounds.Width / 2, containedDirVec.Y / containedDirVec.X * (bounds.Width / 2)) :
                                        new Vector2(containedDirVec.X / containedDirVec.Y * (bounds.Height / 2), bounds.Height / 2);

                    var perimeterPointLength = perimeterPoint.Length();
                    // Speed rises linearly from 0 at the dead zone to 1 at the edge, and stays at
                    // 1 in the buffer. An offset of 150 with a dead zone of 10 and an edge at 200
                    // gives 140 / 190 ≈ 0.737.
                    var speedFractionOfBase = containedLength > perimeterPointLength ? 1 : ((containedLength - deadZoneRadius) / (perimeterPointLength - deadZoneRadius));

                    return DelimitDirectionVec(containedDirVec * speedFractionOfBase, panDirectionsAvailable);
                });
        }

        static IPanRegion GetRadialImmediateStepRegion(Rectangle bounds, IInteractor interactor, PanDirections panDirectionsAvailable)
        {
            // The step vector is the raw offset from the gaze to the center, already clipped to
            // the allowed directions. A farther gaze gives both a bigger step and a longer
            // duration through GetStepDuration.
            return new PositionBasedStepPanRegion("radialStep", interactor, new Rectangle(bounds.X - BufferBreadthMm, bounds.Y - BufferBreadthMm,
                                                bounds.Width + BufferBreadthMm * 2, bounds.Height + BufferBreadthMm * 2), 1, 0,
                v => GetStepDuration(DelimitDirectionVec((-(v - bounds.Center)), panDirectionsAvailable).Length()), // because of small dead center area, unit vector shouldn't be used here
                v => DelimitDirectionVec((-(v - bounds.Center)), panDirectionsAvailable));
        }

        //The longer distance, the longer time to go there
        public static double GetStepDuration(double length)
        {
            // Linear in the length. A base of 200, a coefficient of 2 and a length of 50 give 200
            // + 2 * 50 = 300.
            return StepDurationBaseMs + StepDurationCoefficient * length;
        }

        public static IEnumerable<IPanRegion> GetAppropriatePanRegions(bool isContinuousMode, bool isHandsFree, IInteractor interactor, Rectangle bounds, PanningProfile panningProfile, PanDirections panDirectionsAvailable, IStateBag panningState)
        {
            // The radial profile skips the profile settings entirely and returns one region
            // covering the whole bounds.
            if (panningProfile == PanningProfile.RadialCentric)
            {
                if (!isContinuousMode)
                {
                    return new[] { GetRadialImmediateStepRegion(bounds, interactor, panDirectionsAvailable) };
                }

                // Hands-free and triggered continuous modes differ only in the dead zone radius.
                return new[] { GetRadialContinuousRegion(bounds, interactor, isHandsFree ? RadialHandsFreeDeadZoneRadiusMm : RadialTriggeredDeadZoneRadiusMm, panDirectionsAvailable) };
            }

            var isSphericalBounds = panningProfile == PanningProfile.Spherical || panningProfile == PanningProfile.LooseSpherical || panningProfile == PanningProfile.MonitorOptimized;

            // The mode chooses one of three profile subtrees; step mode only exists for triggered
            // use.
            var typePath = isContinuousMode ? (isHandsFree ? "handsFree" : "triggeredContinuous") : "triggeredStep";
            var profilePath = $"global.panning.profiles.{panningProfile.ToString()}.{typePath}";

            var regions = new List<IPanRegion>();
            var profileNode = panningState.GetNode(profilePath);
            // A missing profile is logged and gives an empty list, so the interactor gets no pan
            // regions.
            if (profileNode == null)
            {
                typeof(PanRegionSetFactory).LogError("Can't load pan regions");
                return regions;
            }

            double temp;
            // A ratio missing from the profile is passed to the calculator as NaN rather than as a
            // number.
            var upperRatio = profileNode.TryGetValue(out temp, profilePath + ".upperRatio") ? temp : double.NaN;
            var middleUpperRatio = profileNode.TryGetValue(out temp, profilePath + ".middleUpperRatio") ? temp : double.NaN;
            var middleLowerRatio = profileNode.TryGetValue(out temp, profilePath + ".middleLowerRatio") ? temp : double.NaN;
            var lowerRatio = profileNode.TryGetValue(out temp, profilePath + ".lowerRatio") ? temp : double.NaN;
            var sidesRatio = profileNode.TryGetValue(out temp, profilePath + ".sidesRatio") ? temp : double.NaN;

            var boundsCalc = new UniversalBoundsCalculator(bounds, isSphericalBounds, MinPanZoneBreadthMm, MaxPanZoneBreadthMm,
                                                                    BufferBreadthMm, upperRatio, middleUpperRatio, middleLowerRatio, lowerRatio, sidesRatio);

            foreach (var measured in boundsCalc.Bounds)
            {
                // Only the first Middle rectangle is used. It has speed 0 and a zero vector, so
                // gaze there produces no pan.
                if (measured.Key == PanDirection.Middle)
                {
                    regions.Add(new PositionBasedPanRegion("middle", interactor, measured.Value.First(), 0,
                        v => DelimitDirectionVec(new Vector2(0, 0), panDirectionsAvailable)));
                    continue;
                }

                // The direction's type string picks the region kind. A missing or unknown type
                // adds nothing for that direction. Each kind adds one region per rectangle the
                // calculator gives for that direction.
                switch (profileNode.GetValue<string>($"{profilePath}.{measured.Key}.type"))
                {
                    case "momentum":
                        foreach (var bound in measured.Value)
                        {
                            regions.Add(GetMomentumRegion(bound, measured.Key, bounds, interactor, panDirectionsAvailable));
                        }
                        break;
                    case "step":
                        // Any stepType other than "adaptive" gives fixed-size steps.
                        var adaptive = profileNode.GetValue<string>($"{profilePath}.{measured.Key}.stepType") == "adaptive";

                        foreach (var bound in measured.Value)
                        {
                            regions.Add(GetImmediateStepRegion(bound, measured.Key, adaptive, bounds, interactor, panDirectionsAvailable));
                        }
                        break;
                    case "dwellStep":
                        foreach (var bound in measured.Value)
                        {
                            regions.Add(GetDwellStepRegion(bound, measured.Key, bounds, interactor, panDirectionsAvailable));
                        }
                        break;
                    case "positionBased":
                        // The value passes through IfZero with 0.01 because the speed curves
                        // divide by Math.Exp(exponential) - 1, which is 0 when exponential is 0.
                        var exponential = profileNode.GetValue<double>($"{profilePath}.{measured.Key}.exponential").IfZero(0.01);
                        foreach (var bound in measured.Value)
                        {
                            regions.Add(GetPositionBasedRegion(bound, measured.Key, exponential, interactor, panDirectionsAvailable));
                        }
                        break;
                }
            }

            return regions;
        }
    }
}
