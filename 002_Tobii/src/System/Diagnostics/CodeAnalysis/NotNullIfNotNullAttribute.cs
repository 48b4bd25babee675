using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace, this is the namespace we need it to be for CodeAnalysisAttributes to be useful.

namespace System.Diagnostics.CodeAnalysis
{
    /// <summary>
    ///     Specifies that the output will be non-<see langword="null" /> if the named parameter is non-<see langword="null" />.
    /// </summary>
    /// <remarks>
    ///     Reference: https://github.com/dotnet/roslyn/blob/master/docs/features/nullable-metadata.md
    /// </remarks>
    
    [AttributeUsage (AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
    internal sealed class NotNullIfNotNullAttribute : Attribute
    { 
        /// <summary>
        /// The compiler matches attributes by full name, so this internal copy in
        /// System.Diagnostics.CodeAnalysis lets nullable analysis read it on a framework that lacks
        /// the type.
        /// </summary>
        public NotNullIfNotNullAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// Names a parameter of the same member; a wrong name is not an error but makes the
        /// attribute have no effect.
        /// </summary>
        public string ParameterName { get; }
    }
}
