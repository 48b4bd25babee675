/*
 * An exception type for settings errors that only forwards its arguments to Exception and adds no
 * state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace Tobii.GazeViewer.Common.Settings
{
    [Serializable]
    public class SettingsException : Exception
    {
        public SettingsException()
        {
        }


        public SettingsException(string message)
            : base(message)
        {
        }

        public SettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, needed so the [Serializable] type can be rebuilt when
        /// deserialized.
        /// </summary>
        protected SettingsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
