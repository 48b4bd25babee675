/*
 * Holds the outcome of one registry write with the request Id and flattens it into a property bag
 * under IsSuccessful, ErrorMessage and Id. IsSuccessful goes in as the text of the bool together
 * with a bool type marker.
 */
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Core.RegistryWrite
{
    public class RegistryWriteResponse : IPropertyBagConvertible
    {
        public RegistryWriteResponse(bool isSuccessful, string errorMessage)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccessful { get; private set; }

        public string ErrorMessage { get; private set; }

        public string Id { get; set; }

        public IPropertyBag ConvertToPropertyBag()
        {
            var builder = new PropertyBagBuilder();
            builder.Add("IsSuccessful", IsSuccessful.ToString(), typeof(bool));
            builder.Add("ErrorMessage", ErrorMessage);
            builder.Add("Id", Id);

            return builder.Build();
        }
    }
}
