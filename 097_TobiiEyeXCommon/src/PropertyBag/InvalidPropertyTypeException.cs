/*
 * Exception for a type mismatch that records the expected and actual types and names both in its
 * message.
 */
using System;

namespace Tobii.EyeX.Common.PropertyBag
{
    public class InvalidPropertyTypeException : Exception
    {
        /// <summary>
        /// Arguments come expected-first, but the message names the actual type first.
        /// </summary>
        public InvalidPropertyTypeException(Type expectedType, Type actualType)
            : base(string.Format("Type mismatch. {0} can not be assiged to {1}", actualType, expectedType))
        {
            ExpectedType = expectedType;
            ActualType = actualType;
        }

        public Type ExpectedType { get; private set; }

        public Type ActualType { get; private set; }
    }
}
