// Stands in for System.Runtime.InteropServices.TypeIdentifierAttribute on the type-library types this stand-in compiles
// from part 117: here they are the library's own types, not types embedded from a primary interop assembly.
using System;

namespace SYNCTRLLib
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Delegate | AttributeTargets.Interface | AttributeTargets.Struct)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute(string scope, string identifier)
        {
            Scope = scope;
            Identifier = identifier;
        }

        public string Scope { get; }

        public string Identifier { get; }
    }
}
