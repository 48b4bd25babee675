namespace Tobii.Configuration.Common.ResourceHandling
{
    /// <summary>
    ///     Resolves style resources through a configured resource dictionary manager.
    /// </summary>
    public static class ResourceDictionaryResolver
    {
        private static IResourceDictionaryMgr _resourceDictionaryMgr;

        /// <summary>
        ///     Set the IResourceDictionaryMgr object to be used by the ResourceDictionaryResolver.ResolveStyles method.
        ///     This method has to be called once at application startup for ResourceDictionaryResolver.ResolveStyles
        ///     to have any effect.
        /// </summary>
        public static void Init(IResourceDictionaryMgr resourceDictionaryMgr)
        {
            // Passing null, or calling again, replaces the manager; with null, ResolveStyles does
            // nothing.
            _resourceDictionaryMgr = resourceDictionaryMgr;
        }

        /// <summary>
        ///     Makes sure that the style resource dictionary specific for configured language and color theme are
        ///     being used in the resource pool.</summary>
        public static void ResolveStyles()
        {
            // Does nothing until Init has set a manager.
            _resourceDictionaryMgr?.ResolveStyles();
        }
    }
}
