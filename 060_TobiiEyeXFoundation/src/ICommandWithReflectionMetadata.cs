/*
 * Shadows the command interface's Data and CommandType so the reflection layer can find them under
 * the attached property names.
 */
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Reflection;

namespace Tobii.EyeX.Foundation
{
    public interface ICommandWithReflectionMetadata : Framework.ICommand
    {
        [Property]
        [ReflectingPropertyName("Data")]
        new IPropertyBag Data { get; }

        [Property]
        [ReflectingPropertyName("CommandType")]
        new Tobii.Interaction.Framework.CommandType CommandType { get; }
    }
}
