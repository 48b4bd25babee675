/*
 * Converts values of T to strings and parses such strings back into T.
 */
namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    public interface IDataSerializer<T>
    {
        string ToStringRepresentation(T data);
        T Parse(string value);
    }
}
