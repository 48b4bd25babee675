namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Lets an object take values from another of type T; in makes T contravariant.
    /// </summary>
    public interface IOverridable<in T>
    {
        void OverrideBy(T other);
    }
}
