using System.Linq;

namespace Briteza.Keyboard.Core.Utilities.Logging
{
    /// <summary>
    /// The arguments of a logged method call, given as name, value, name, value, ...
    /// </summary>
    public class Arguments
    {
        private readonly object[] _namesAndValues;

        public Arguments(params object[] namesAndValues)
        {
            _namesAndValues = namesAndValues ?? new object[0];
        }

        /// <summary>
        /// "key=A, keyEvent=Down".
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", Enumerable.Range(0, (_namesAndValues.Length + 1) / 2)
                .Select(i => $"{_namesAndValues[2 * i]}={(2 * i + 1 < _namesAndValues.Length ? _namesAndValues[2 * i + 1] : null)}"));
        }
    }
}
