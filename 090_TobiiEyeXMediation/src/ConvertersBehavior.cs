/*
 * Provides one converter per behavior type, which rewrites coordinates inside the behavior's
 * property bag when data goes from server to client. Each class names its type through
 * ConverterFor, the key Converter dispatches on. Gaze point, fixation and zoom data are converted
 * as positions with ToPixelSpace. Pannable steps and velocities use ToPixelUnit instead. Classes
 * that override nothing rely on SpaceConverterBase for both directions. The zoomable converter
 * overrides ToMmSpace with an empty body, so its data goes to the server as given.
 */
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Mediation
{
    /// <summary>
    /// Adds no members. It binds SpaceConverterBase to BehaviorType and IBehavior and exposes it as
    /// IBehaviorConverter, so Converter can hold all behavior converters in one dictionary.
    /// </summary>
    public abstract class BehaviorConverterBase : SpaceConverterBase<BehaviorType, IBehavior>, IBehaviorConverter
    {
    }

    public class GazePointBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.GazePoint;

        public override void ToPixelSpace(IBehavior behavior)
        {
            // Fetches the bag by the "Data" key, whereas the fixation and zoom converters use
            // behavior.Data.
            var data = behavior.GetValue<IPropertyBag>("Data");

            // lean just to be safe because the conversion methods may be called from multiple threads
            var x = data.GetValueLean<double>("X");
            var y = data.GetValueLean<double>("Y");

            // X and Y are converted together as one point and written back into the same bag. The
            // behavior is modified in place, so converting it twice would apply the transform
            // twice.
            var convertedPoint = _spaceChanger.ToPixelSpace(new Vector2(x, y));

            data.SetValue("X", convertedPoint.X);
            data.SetValue("Y", convertedPoint.Y);
        }
    }

    public class FixationDataBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.FixationData;

        public override void ToPixelSpace(IBehavior behavior)
        {
            var data = behavior.Data;

            // lean just to be safe because the conversion methods may be called from multiple threads
            var x = data.GetValueLean<double>("X");
            var y = data.GetValueLean<double>("Y");

            var convertedPoint = _spaceChanger.ToPixelSpace(new Vector2(x, y));

            data.SetValue("X", convertedPoint.X);
            data.SetValue("Y", convertedPoint.Y);
        }
    }

    public class InternalZoomableBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.Internal_Zoomable;

        public override void ToPixelSpace(IBehavior behavior)
        {
            var data = behavior.Data;

            // lean just to be safe because the conversion methods may be called from multiple threads
            var x = data.GetValueLean<double>("ZoomGazePointX");
            var y = data.GetValueLean<double>("ZoomGazePointY");

            var convertedPoint = _spaceChanger.ToPixelSpace(new Vector2(x, y));

            data.SetValue("ZoomGazePointX", convertedPoint.X);
            data.SetValue("ZoomGazePointY", convertedPoint.Y);
        }

        /// <summary>
        /// The empty override keeps ZoomGazePointX and ZoomGazePointY unchanged on the way to the
        /// server.
        /// </summary>
        public override void ToMmSpace(IBehavior behavior, bool checkForCachedData)
        {
        }
    }

    public class PannableBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.Pannable;

        public override void ToPixelSpace(IBehavior behavior)
        {
            var data = behavior.GetValueLean<IPropertyBag>("Data");

            // lean just to be safe because the conversion methods may be called from multiple threads
            if (!data.TryGetValueLean<PannableEventType>("PannableEventType", out var eventType))
            {
                return;
            }

            switch (eventType)
            {
                case PannableEventType.PanStep:
                    {
                        // The success flags are ignored. A missing component is still converted
                        // and written back using whatever value the call left in the out variable.
                        data.TryGetValueLean<double>("PanStepX", out var panStepX);
                        data.TryGetValueLean<double>("PanStepY", out var panStepY);

                        // Steps use ToPixelUnit rather than the ToPixelSpace that the gaze point
                        // converters use for positions.
                        var convertedPoint = _spaceChanger.ToPixelUnit(new Vector2(panStepX, panStepY));

                        data.SetValue("PanStepX", convertedPoint.X);
                        data.SetValue("PanStepY", convertedPoint.Y);
                        break;
                    }
                // Event types other than PanStep and PanVelocity are not converted.
                case PannableEventType.PanVelocity:
                    {
                        data.TryGetValueLean<double>("PanVelocityX", out var panVelocityX);
                        data.TryGetValueLean<double>("PanVelocityY", out var panVelocityY);

                        var convertedPoint = _spaceChanger.ToPixelUnit(new Vector2(panVelocityX, panVelocityY));

                        data.SetValue("PanVelocityX", convertedPoint.X);
                        data.SetValue("PanVelocityY", convertedPoint.Y);
                        break;
                    }
            }
        }
    }

    public class ActivatableConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.Activatable;
        // No conversions needed
    }

    public class EnterLeaveBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.GazeAware;

        // No conversions needed
    }
    public class EyePositionDataBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.EyePositionData;
        // No conversions needed
    }

    /// <summary>
    /// These two converters override nothing, so both directions use SpaceConverterBase's behavior.
    /// </summary>
    public class GazeDataDiagnosticsBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.Internal_GazeDataDiagnostics;
    }

    public class InternalRawGazeDataBehaviorConverter : BehaviorConverterBase
    {
        public override BehaviorType ConverterFor => BehaviorType.Internal_RawGazeData;
    }

}
