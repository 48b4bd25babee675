/*
 * Holds the pan settings that a pannable behavior carries: the profile, the hands-free flag and
 * the allowed directions. It can also rebuild them from a property bag. Create reads the three
 * known keys with defaults and counts how many came from the bag, then uses that count to decide
 * whether leftover entries must be copied as extra properties. The deep copy and the property
 * collection both work on the three backing fields, so a value written through the bag is the one
 * a copy receives.
 */
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Foundation {
    public class PannablePayload : InteractionObjectBase, ICopyable<PannablePayload>, ICopyableObject {
        private PanningProfile _profile;
        private bool _panHandsFree;
        private PanDirections _panDirectionsAvailable;

        public PanningProfile Profile { get => _profile; set => _profile = value; }
        public bool PanHandsFree { get => _panHandsFree; set => _panHandsFree = value; }
        public PanDirections PanDirectionsAvailable { get => _panDirectionsAvailable; set => _panDirectionsAvailable = value; }

        public static PannablePayload Create(IPropertyBag sourceBag) {

            // The count starts at the number of known keys. Every fallback that runs subtracts
            // one, which leaves how many known keys the bag supplied.
            var expectedMutualExProperties = 3;
            var profile = sourceBag.GetValueOrFallback("Profile", () => {
                expectedMutualExProperties--;
                return PanningProfile.All;
            });
            var panHandsFree = sourceBag.GetValueOrFallback("PanHandsFree", () => {
                expectedMutualExProperties--; 
                return false;
            });
            var panDirections = sourceBag.GetValueOrFallback("PanDirectionsAvailable", () => {
                expectedMutualExProperties--;
                return PanDirections.All;
            });

            var behavior = new PannablePayload {
                Profile = profile,
                PanHandsFree = panHandsFree,
                PanDirectionsAvailable = panDirections
            };

            var properties = sourceBag.GetProperties();
            // If the bag holds no more entries than the known keys it supplied, nothing extra
            // remains. For example, a bag with Profile and PanHandsFree leaves the count at 2: a
            // bag of two entries returns here, while a third, custom entry is copied below.
            if (properties.Length <= expectedMutualExProperties) return behavior;

            foreach (var property in properties
                .Where(prop => prop.Name != "Profile" && prop.Name != "PanHandsFree" && prop.Name != "PanDirectionsAvailable")) {
                behavior.CreateProperty(property.Name, property.Value, property.ValueType, property.Attributes);
            }
            
            return behavior;
        }

        public PannablePayload CreateDeepCopy() {
            var target = new PannablePayload {
                _profile = _profile,
                _panHandsFree = _panHandsFree,
                _panDirectionsAvailable = _panDirectionsAvailable
            };

            if (ExtraProperties != null) {
                var t = (InteractionObjectBase)target;
                CopyExtraProperties(ref t);
            }

            return target;
        }

        public object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<PannablePayload> EnsureFuncProperties() {
            var collection = new PropertyCollection<PannablePayload> { InteractionObject = this };
            // Each entry reads and writes one backing field of the instance passed in, so the bag
            // view and the typed properties always agree.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "Profile",
                    new FuncProperty<PannablePayload, PanningProfile>("Profile",
                        payload => payload._profile,
                        (payload, value) => payload._profile = value) {PropertyCollection = collection}
                },
                {
                    "PanHandsFree",
                    new FuncProperty<PannablePayload, bool>("PanHandsFree",
                        payload => payload._panHandsFree,
                        (payload, value) => payload._panHandsFree = value) {PropertyCollection = collection}
                },
                {
                    "PanDirectionsAvailable",
                    new FuncProperty<PannablePayload, PanDirections>("PanDirectionsAvailable",
                        payload => payload._panDirectionsAvailable,
                        (payload, value) => payload._panDirectionsAvailable = value)
                        {PropertyCollection = collection}
                }
            };
            return collection;
        }
    }
}
