/*
 * Declares an assembly attribute, allowed several times, whose constructor accepts a name and
 * keeps nothing.
 */
using System;
using System.Reflection;
namespace vc.cppcli.attributes.i
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple=true)]
    internal class CppInlineNamespaceAttribute
        : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}
