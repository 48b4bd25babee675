using System;

namespace System.Diagnostics.CodeAnalysis {
	/// <summary>Specifies that an output will not be <see langword="null"/> even if the corresponding type allows it. Specifies that an input argument was not <see langword="null"/> when the call returns.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
	internal sealed class NotNullAttribute : Attribute { }

	/// <summary>Specifies that the output will be non-<see langword="null"/> if the named parameter is non-<see langword="null"/>.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
	internal sealed class NotNullIfNotNullAttribute : Attribute {
		/// <summary>Initializes the attribute with the associated parameter name.</summary>
		/// <param name="parameterName">
		/// The associated parameter name.  The output will be non-<see langword="null"/> if the argument to the parameter specified is non-<see langword="null"/>.
		/// </param>
		public NotNullIfNotNullAttribute(string parameterName) => ParameterName = parameterName;

		/// <summary>Gets the associated parameter name.  The output will be non-<see langword="null"/> if the argument to the parameter specified is non-<see langword="null"/>.</summary>
		public string ParameterName { get; }
	}
}
