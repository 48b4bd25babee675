using System;
using System.Globalization;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Writes the client's own log statements, in the type's name as scope, to the logging model
    /// the environment was initialized with.
    /// </summary>
    internal class LogWriter
    {
        private readonly string _scope;

        public LogWriter(Type type)
        {
            _scope = type.Name;
        }

        public void WriteError(string format, params object[] args)
        {
            Interop.EyeX.WriteLogMessage(LogLevel.Error, _scope, string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
