using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tobii.EyeX.Common.PropertyBag;
using Xunit;

namespace Tobii.EyeX.Common.Tests
{
    public class PropertyBagTests
    {
        [Fact]
        public void JsonRoundTripKeepsValuesAndNestingAndDropsVolatileProperties()
        {
            var bag = new PropertyBagBuilder
            {
                { "Name", "tracker" },
                { "Count", 3 },
                { "Ratio", 1.5 },
                { "Enabled", true },
                { "Tags", new[] { "a", "b" } },
                { "Offset", new PropertyBagBuilder { { "X", 1.25 }, { "Y", -2.0 } } },
            }.Build();
            bag.CreateProperty("Cache", "stale", "volatile");

            var stream = new MemoryStream();
            bag.ToStream(stream, closeStream: false);
            stream.Position = 0;
            var readBack = JsonPropertyBag.FromStream(stream);

            Assert.True(readBack.EqualsPropertyBag(bag));
            Assert.Equal(3, readBack.GetValue<int>("Count"));
            Assert.Equal(-2.0, readBack.GetValue<IPropertyBag>("Offset").GetValue<double>("Y"));
            Assert.Equal(new object[] { "a", "b" }, ((System.Collections.IEnumerable)readBack.GetValue<object>("Tags")).Cast<object>());
            Assert.False(readBack.TryGetProperty("Cache", out _));
        }

        [Fact]
        public void EqualsPropertyBagSeesAChangedNestedValue()
        {
            var left = JsonPropertyBag.FromStream(ToStream("{\"A\":{\"B\":1}}"));
            var right = JsonPropertyBag.FromStream(ToStream("{\"A\":{\"B\":2}}"));

            Assert.False(left.EqualsPropertyBag(right));
            Assert.False(new PropertyBagBuilder { { "Ids", new List<int> { 1, 2 } } }.Build()
                .EqualsPropertyBag(new PropertyBagBuilder { { "Ids", new List<int> { 1, 3 } } }.Build()));
        }

        [Fact]
        public void UniqueIntersectionKeepsACommonPropertyWhoseLeftValueIsNull()
        {
            var left = new PropertyBagBuilder { { "Name", null }, { "Count", 1 } }.Build();
            var right = new PropertyBagBuilder { { "Name", "tracker" }, { "Count", 1 } }.Build();

            var result = left.UniqueIntersection(right);

            Assert.Equal(new[] { "Name" }, result.PropertyNames.ToArray());
            Assert.Null(result.GetValue<object>("Name"));
        }

        [Fact]
        public void AggregatedBagLooksUpInOrderAndCreatesInFrontOfSuppliedBags()
        {
            var first = new PropertyBagBuilder { { "Shared", "first" }, { "OnlyFirst", 1 } }.Build();
            var second = new PropertyBagBuilder { { "Shared", "second" }, { "OnlySecond", 2 } }.Build();
            var aggregated = new AggregatedPropertyBag(first, second);

            Assert.Equal("first", aggregated.GetValue<string>("Shared"));
            Assert.Equal(2, aggregated.GetValue<int>("OnlySecond"));
            Assert.Equal(new[] { "OnlyFirst", "OnlySecond", "Shared" }, aggregated.PropertyNames.ToArray());

            aggregated.CreateProperty("Shared", typeof(string)).Value = "own";
            Assert.Equal("own", aggregated.GetValue<string>("Shared"));
            Assert.Equal("first", first.GetValue<string>("Shared"));
        }

        [Fact]
        public void AggregatedBagPassesOnChangesOfObservableBagsUntilDisposed()
        {
            var inner = new ObservableBag();
            var aggregated = new AggregatedPropertyBag(inner);
            object sender = null;
            string changed = null;
            aggregated.PropertyChanged += (s, e) => { sender = s; changed = e.Property.Name; };

            inner.Raise("Level");
            Assert.Same(aggregated, sender);
            Assert.Equal("Level", changed);

            aggregated.Dispose();
            changed = null;
            inner.Raise("Level");
            Assert.Null(changed);
        }

        [Fact]
        public void SettingAValueOfAnotherTypeIsRefused()
        {
            var bag = new MutablePropertyBag();
            var property = bag.CreateProperty("Count", typeof(int));
            property.Value = 4;

            Assert.Throws<InvalidPropertyTypeException>(() => property.Value = "four");
            Assert.Equal(4, property.Value);
        }

        [Fact]
        public void JsonStringThatLooksLikeADateStaysAString()
        {
            var bag = JsonPropertyBag.FromStream(ToStream("{\"Installed\":\"2020-01-02T03:04:05\"}"));

            Assert.Equal("2020-01-02T03:04:05", bag.GetValue<string>("Installed"));
        }

        [Fact]
        public void ReflectingBagWithFieldsTakesInheritedFieldsOnce()
        {
            var bag = new ReflectingPropertyBag(new DerivedWithFields { BaseField = 1, OwnField = 2 }, includeFields: true);

            Assert.Equal(new[] { "BaseField", "OwnField" }, bag.PropertyNames.OrderBy(name => name).ToArray());
            Assert.Equal(1, bag.GetValue<int>("BaseField"));
        }

        private class BaseWithFields
        {
            public int BaseField;
        }

        private class DerivedWithFields : BaseWithFields
        {
            public int OwnField;
        }

        private static Stream ToStream(string text) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text));

        private class ObservableBag : MutablePropertyBag, IObservablePropertyBag
        {
            public new event EventHandler<PropertyBagPropertyChangedEventArgs> PropertyChanged;

            public void Raise(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyBagPropertyChangedEventArgs(new BasicProperty(name, typeof(object), null)));
            }
        }
    }
}
