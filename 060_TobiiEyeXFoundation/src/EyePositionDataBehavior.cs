/*
 * Builds eye position behaviors, either bare with only the type set or filled from a timestamped
 * eye position package. The filled form assembles a nested property bag, with root fields plus a
 * Data bag, and hands it to the interaction object factory.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class EyePositionDataBehavior : Behavior
    {
        /// <summary>
        /// The parameterless form sets only BehaviorType through an object initializer and supplies
        /// no data.
        /// </summary>
        public static EyePositionDataBehavior Create()
        {
            return new EyePositionDataBehavior()
            {
                BehaviorType = BehaviorType.EyePositionData
            };
        }

        public static EyePositionDataBehavior Create(TimestampedEyePositionPackage timestampedEyePositionPackage)
        {
            var rootBuilder = new PropertyBagBuilder();

            // The package timestamp goes on the root, while the inner Data bag gets the timestamp
            // of the nested data, so two timestamps are stored.
            rootBuilder.Add("BehaviorType", BehaviorType.EyePositionData);
            rootBuilder.Add("Timestamp", timestampedEyePositionPackage.Timestamp);

            var dataBuilder = new PropertyBagBuilder();
            {
                dataBuilder.Add("Timestamp", timestampedEyePositionPackage.Data.Timestamp);
                dataBuilder.Add("HasLeftEyePosition", timestampedEyePositionPackage.Data.Data.HasLeftEyePosition);
                dataBuilder.Add("HasRightEyePosition", timestampedEyePositionPackage.Data.Data.HasRightEyePosition);
                // Each position becomes a nested property bag, and all four positions pass the
                // same flags, true, false, false.
                dataBuilder.Add("LeftEyePosition", timestampedEyePositionPackage.Data.Data.LeftEyePosition.ToPropertyBag(true, false, false));
                dataBuilder.Add("RightEyePosition", timestampedEyePositionPackage.Data.Data.RightEyePosition.ToPropertyBag(true, false, false));
                dataBuilder.Add("LeftEyePositionNormalized", timestampedEyePositionPackage.Data.Data.LeftEyePositionNormalized.ToPropertyBag(true, false, false));
                dataBuilder.Add("RightEyePositionNormalized", timestampedEyePositionPackage.Data.Data.RightEyePositionNormalized.ToPropertyBag(true, false, false));
            }

            rootBuilder.Add("Data", dataBuilder.Build());

            // The factory turns the built root bag into the behavior instance instead of calling
            // the constructor.
            return InteractionObjectFactory.CreateObject<EyePositionDataBehavior>(rootBuilder.Build());
        }

    }
}
