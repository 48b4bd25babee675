using System;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// A serializer made of the two conversion functions it is given.
    /// </summary>
    public class GenericSerializer<T> : IDataSerializer<T>
    {
        private readonly Func<T, string> _toString;
        private readonly Func<string, T> _parse;

        public GenericSerializer(Func<T, string> toString, Func<string, T> parse)
        {
            _toString = toString;
            _parse = parse;
        }

        public string ToStringRepresentation(T data)
        {
            return _toString(data);
        }

        public T Parse(string value)
        {
            return _parse(value);
        }
    }
}
