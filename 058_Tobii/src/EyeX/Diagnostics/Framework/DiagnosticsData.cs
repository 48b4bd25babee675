using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Diagnostics.Framework
{
    public class DiagnosticsData : InteractionObjectBase
    {
        public DiagnosticsData()
        {
            
        }

        public DiagnosticsData(DiagnosticsDataType dataType, object content = null)
        {
            DataType = dataType;

            // A null content leaves Content unset rather than holding an empty serialized bag.
            if(content != null)
            {
                //convert the provided value in a propertybag (either a system object or a propertybag will be converted)
				IPropertyBag propertyBag = content.ToPropertyBag(false);

                //write the propertybag inside a byte array
                var serializedContent = BinaryPropertyBagSerializer.Serialize(propertyBag, false);

                //update the content.
                Content = serializedContent.ToByteArray();
            }
        }

        /// <summary>
        /// DataType and Content carry the Property attribute so they travel with the object when it
        /// is itself turned into a property bag.
        /// </summary>
        [Property]
        public DiagnosticsDataType DataType { get; set; }

        [Property]
        public byte[] Content { get; set; }

        public IPropertyBag GetContentAsBag()
        {
            // Content stays null when the object was built without content or by the parameterless
            // constructor, so a bag is only available after content was serialized in the
            // two-argument constructor.
            return BinaryPropertyBagSerializer.Deserialize(Content);
        }

        /// <summary>
        /// Get the content of the diagnostics data as an interaction object that is
        /// created from the PropertyBag holding the content.
        /// </summary>
        public TObject GetContentAs<TObject>() where TObject : InteractionObjectBase
        {
            var propertyBag = GetContentAsBag();

            // The typed object is rebuilt from the stored bag, so TObject must match the
            // properties that were serialized.
            var ret = InteractionObjectFactory.CreateObject<TObject>(propertyBag);

            return ret;
        }
    }
}
