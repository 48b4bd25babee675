using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;
using Xunit;

namespace Tobii.EyeX.Framework.Tests
{
    public class StateBagTests
    {
        [Fact]
        public void A_state_bag_restored_from_its_own_property_bag_has_the_same_path_and_data()
        {
            var original = StateBag.CreateForValue(new PropertyPath("eyeTracking.profile.name"), "Guest");

            var restored = StateBag.CreateFromPropertyBag(original.ConvertToPropertyBag());

            Assert.Equal("eyeTracking.profile.name", restored.RepresentsNode.Path);
            Assert.Equal("Guest", restored.Data.GetValue<string>("name"));
        }
    }
}
