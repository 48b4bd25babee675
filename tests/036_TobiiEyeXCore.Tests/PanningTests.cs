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
    }
}
