namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Object that can be validated.
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Validate this object.
        /// </summary>
        void Validate();
    }
}
