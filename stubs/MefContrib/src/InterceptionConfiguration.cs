// Stands in for MefContrib's MefContrib.Hosting.Interception.Configuration.InterceptionConfiguration (MefContrib is not served).
using System.Collections.Generic;
using MefContrib.Hosting.Interception;

namespace MefContrib.Hosting.Interception.Configuration
{
    /// <summary>
    /// The interceptors an <see cref="InterceptingCatalog"/> applies, in the order they were added.
    /// </summary>
    public class InterceptionConfiguration
    {
        private readonly List<IExportedValueInterceptor> _interceptors = new List<IExportedValueInterceptor>();

        public IEnumerable<IExportedValueInterceptor> Interceptors => _interceptors;

        public InterceptionConfiguration AddInterceptor(IExportedValueInterceptor interceptor)
        {
            _interceptors.Add(interceptor);
            return this;
        }
    }
}
