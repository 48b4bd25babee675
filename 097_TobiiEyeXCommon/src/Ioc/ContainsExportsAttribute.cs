using System;

namespace Tobii.EyeX.Common.Ioc
{
    /// <summary>
    /// Marks an assembly whose MEF exports <see cref="ConfigurableCatalog"/> loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ContainsExportsAttribute : Attribute
    {
    }
}
