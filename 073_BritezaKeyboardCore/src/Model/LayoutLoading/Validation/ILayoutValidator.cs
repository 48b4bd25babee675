/*
 * Checks an ILayout. Validate returns void, so it gives no result back as a value.
 */
using Briteza.Keyboard.Core.Model.Entities.Layout;
using Briteza.Keyboard.Core.Model.LayoutLoading.Parsing;

namespace Briteza.Keyboard.Core.Model.LayoutLoading.Validation
{
    internal interface ILayoutValidator
    {
        void Validate(ILayout layout);
    }
}
