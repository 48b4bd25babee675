namespace Tobii.EyeX.Interaction.Core.Utils
{
    /// <summary>
    /// SystemEnvironment implementation gets values from the .NET Environment class.
    /// </summary>
    public sealed class SystemEnvironment : ISystemEnvironment
    {
        #region Implementation of ISystemEnvironment

        /// <summary>
        /// Environment.TickCount is milliseconds since system start and wraps to negative after
        /// about 24.9 days.
        /// </summary>
        public int TickCount => System.Environment.TickCount;

        #endregion
    }
}
