namespace ZalreRia.EyeAssist.Common.Exceptions
{
    using System;

    /// <summary>
    /// Thrown by a member that its type does not support.
    /// </summary>
    [Serializable]
    public class UnsupportedMethodException : NotSupportedException
    {
        public UnsupportedMethodException(string message)
            : base(message)
        {
        }
    }
}
