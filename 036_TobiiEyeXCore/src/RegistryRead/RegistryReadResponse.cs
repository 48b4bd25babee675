/*
 * Holds the outcome of one registry read together with the request Id. It flattens them into a
 * property bag under IsSuccessful, FieldValue, ErrorMessage and Id so they can be published as a
 * state value.
 */
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Core.RegistryRead
{
    public class RegistryReadResponse : IPropertyBagConvertible
    {
        public RegistryReadResponse(bool isSuccessful, string fieldValue, string errorMessage)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage;
            FieldValue = fieldValue;
        }

        public bool IsSuccessful { get; private set; }

        public string FieldValue { get; private set; }

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Settable because the reader creates the response and the caller stamps the request Id on
        /// it afterwards.
        /// </summary>
        public string Id { get; set; }

        public IPropertyBag ConvertToPropertyBag()
        {
            var builder = new PropertyBagBuilder();
            builder.Add("IsSuccessful", IsSuccessful.ToString(), typeof(bool));
            builder.Add("FieldValue", FieldValue);
            builder.Add("ErrorMessage", ErrorMessage);
            builder.Add("Id", Id);

            return builder.Build();
        }
    }
}
