namespace Tobii.EyeX.Core
{
    /// <summary>
    /// Interface for extension that need loading/unloading of customizing assemblies.
    /// </summary>
    public interface ISpecificExtensionsLoader
    {
        /// <summary>
        /// Load and Unload are expected to be called as a pair.
        /// </summary>
        void Load();
        void Unload();
    }
}
