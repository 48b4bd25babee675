using System;
using System.Linq;
using System.Reactive.Subjects;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Core.Nodes.Panning;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Core.Tests
{
    public class PanningTests
    {
        [Fact]
        public void A_disposed_merge_detaches_its_inputs_so_their_next_item_goes_nowhere()
        {
            var input = new Subject<int>();
            var merge = new MultiMergeObservable<int>(false);
            Assert.True(merge.TryAdd("a", input));

            merge.Dispose();

            input.OnNext(1);
            Assert.False(input.HasObservers);
        }

        /// <summary>
        /// A horizontal step profile with a step duration of one millisecond per millimetre: the
        /// right region's adaptive step from 10 mm before the right edge is 10 mm long, so it is
        /// done 10 ms after it fires and the region is ready to dwell again.
        /// </summary>
        [Fact]
        public void A_right_step_near_the_right_edge_lasts_as_long_as_its_short_distance()
        {
            var state = StateBag.CreateEmpty("global.panning");
            PanRegionSetFactory.SetConstantsToState(state);
            state.SetValue("global.panning.constants.StepDurationBaseMs", 0.0);
            state.SetValue("global.panning.constants.StepDurationCoefficient", 1.0);
            // The direction is written into the key as the factory writes it (Mono names the
            // zero alias too).
            foreach (var direction in new[] { PanDirection.Left, PanDirection.Right })
            {
                state.SetValue($"global.panning.profiles.Horizontal.triggeredStep.{direction}.type", "step");
                state.SetValue($"global.panning.profiles.Horizontal.triggeredStep.{direction}.stepType", "adaptive");
            }
            PanRegionSetFactory.SetConstantsFromState(state);

            var regions = PanRegionSetFactory.GetAppropriatePanRegions(false, false, Interactor.Default, new Rectangle(0, 0, 300, 200),
                PanningProfile.Horizontal, PanDirections.All, state);
            var right = regions.Single(region => region.Id == $"step{PanDirection.Right}");
            var gaze = new TimestampedVector2(new Vector2(290, 100), 1000);

            var fired = right.Update(new PanRegionState(false, TimestampedPanInfo.Default, 0), gaze, PanInputMode.Accelerating, 1000);
            Assert.True(fired.InMotion);
            var later = right.Update(new PanRegionState(true, fired.PanInfo, fired.Aggregate), gaze, PanInputMode.Accelerating, 1100);

            Assert.Equal(0, later.Aggregate);
        }
    }
}
