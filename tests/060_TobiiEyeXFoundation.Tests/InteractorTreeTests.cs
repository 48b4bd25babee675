using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Xunit;

namespace Tobii.EyeX.Foundation.Tests
{
    public class InteractorTreeTests
    {
        private const string Window = "4711";

        private static IInteractor Region(string id, string parentId, double z, double x, double y, double size)
        {
            return Interactor.Create(id, parentId, Window, z, Bounds.CreateRectangular(new Rectangle(x, y, size, size)));
        }

        private static string[] Ordered(InteractorTree tree, Rectangle bounds)
        {
            return tree.GetNodesInsideBoundsWithParentsWithOrderedSiblings(bounds).Select(node => node.Id).ToArray();
        }

        [Fact]
        public void Nodes_come_depth_first_with_siblings_in_ascending_z()
        {
            var tree = new InteractorTree(Window, true);
            var bounds = new Rectangle(0, 0, 100, 100);
            var interactors = new List<IInteractor>
            {
                Region("window", "_RootId", 0, 0, 0, 100),
                Region("top", "window", 3, 10, 10, 10),
                Region("bottom", "window", 1, 30, 30, 10),
                Region("inside-bottom", "bottom", 5, 32, 32, 5),
                Region("middle", "window", 2, 50, 50, 10)
            };

            Assert.True(tree.UpdateTreeWithInteractors(interactors, ref bounds, 1.0));

            Assert.Equal(new[] { "window", "bottom", "inside-bottom", "middle", "top" }, Ordered(tree, bounds));
        }

        [Fact]
        public void An_authoritative_update_deletes_unreported_regions_inside_its_bounds_only()
        {
            var tree = new InteractorTree(Window, true);
            var all = new Rectangle(0, 0, 1000, 1000);
            tree.UpdateTreeWithInteractors(new List<IInteractor>
            {
                Region("window", "_RootId", 0, 0, 0, 1000),
                Region("near", "window", 1, 50, 50, 10),
                Region("far", "window", 1, 200, 0, 10)
            }, ref all, 1.0);

            var reported = new Rectangle(0, 0, 100, 100);
            Assert.True(tree.UpdateTreeWithInteractors(new List<IInteractor> { Region("window", "_RootId", 0, 0, 0, 1000) }, ref reported, 2.0));

            Assert.Equal(new[] { "window", "far" }, Ordered(tree, all));
        }

        [Fact]
        public void A_parent_loop_that_does_not_reach_the_checked_region_is_reported()
        {
            var snapshot = Snapshot.Create(1.0, Bounds.CreateRectangular(new Rectangle(0, 0, 100, 100)), new[]
            {
                Region("window", "_RootId", 0, 0, 0, 100),
                Region("button", "first", 1, 10, 10, 10),
                Region("first", "second", 1, 10, 10, 20),
                Region("second", "first", 1, 10, 10, 30)
            }, new[] { Window });

            var validation = Task.Run(() => Assert.Throws<InvalidSnapshotException>(() => snapshot.Validate()));

            Assert.True(validation.Wait(10000));
            Assert.Contains("Cyclic reference", validation.Result.Message);
        }

        [Fact]
        public void A_copy_of_a_snapshot_without_interactors_has_an_empty_interactor_list()
        {
            var snapshot = Snapshot.Create(1.0, Bounds.CreateRectangular(new Rectangle(0, 0, 100, 100)), new[] { Window });

            Assert.Empty(snapshot.CreateDeepCopy().Interactors);
        }

        [Fact]
        public void A_snapshot_with_no_bounds_and_a_region_without_data_can_be_copied()
        {
            var snapshot = Snapshot.Create(double.NegativeInfinity, Bounds.CreateNone(), new[] { Window });
            snapshot.AddInteractor(Interactor.Create("virtual", "_VWId", Window, 0, null,
                new List<IBehavior> { Behavior.Create(BehaviorType.ActivatableOnlyWhenEngaged) }, true, true));

            var copy = snapshot.CreateDeepCopy();

            Assert.Equal(BoundsType.None, copy.Bounds.BoundsType);
            var region = Assert.Single(copy.Interactors);
            Assert.Equal(BoundsType.None, region.Bounds.BoundsType);
            Assert.Equal(BehaviorType.ActivatableOnlyWhenEngaged, Assert.Single(region.Behaviors).BehaviorType);
        }
    }
}
