using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace, this is the namespace we need it to be for CodeAnalysisAttributes to be useful.
namespace System.Diagnostics.CodeAnalysis
{
#if !NETSTANDARD2_1
    /// <summary>Specifies that an output will not be null even if the corresponding type allows it.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, Inherited = false)]
    
    internal sealed class NotNullAttribute : Attribute { }
    #endif   
}
