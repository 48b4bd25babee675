// Stands in for MefContrib's MefContrib.Hosting.Interception.InterceptingCatalog (MefContrib is not served).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Runtime.CompilerServices;
using MefContrib.Hosting.Interception.Configuration;

namespace MefContrib.Hosting.Interception
{
    /// <summary>
    /// Offers the parts of another catalog; every value one of its parts exports passes through the
    /// configured interceptors first.
    /// </summary>
    public class InterceptingCatalog : ComposablePartCatalog
    {
        private readonly ComposablePartCatalog _interceptedCatalog;
        private readonly IExportedValueInterceptor[] _interceptors;
        // One wrapper per inner definition, so the container sees the same definition every time
        // (shared parts are kept per definition).
        private readonly ConditionalWeakTable<ComposablePartDefinition, InterceptingPartDefinition> _definitions =
            new ConditionalWeakTable<ComposablePartDefinition, InterceptingPartDefinition>();

        public InterceptingCatalog(ComposablePartCatalog interceptedCatalog, InterceptionConfiguration configuration)
        {
            _interceptedCatalog = interceptedCatalog ?? throw new ArgumentNullException(nameof(interceptedCatalog));
            _interceptors = configuration.Interceptors.ToArray();
        }

        public override IQueryable<ComposablePartDefinition> Parts =>
            _interceptedCatalog.Parts.AsEnumerable().Select(Wrap).AsQueryable();

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _interceptedCatalog.GetExports(definition)
                .Select(export => Tuple.Create(Wrap(export.Item1), export.Item2))
                .ToList();
        }

        private ComposablePartDefinition Wrap(ComposablePartDefinition definition)
        {
            return _definitions.GetValue(definition, d => new InterceptingPartDefinition(d, _interceptors));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _interceptedCatalog.Dispose();
            }

            base.Dispose(disposing);
        }

        private sealed class InterceptingPartDefinition : ComposablePartDefinition
        {
            private readonly ComposablePartDefinition _inner;
            private readonly IExportedValueInterceptor[] _interceptors;

            public InterceptingPartDefinition(ComposablePartDefinition inner, IExportedValueInterceptor[] interceptors)
            {
                _inner = inner;
                _interceptors = interceptors;
            }

            public override IEnumerable<ExportDefinition> ExportDefinitions => _inner.ExportDefinitions;

            public override IEnumerable<ImportDefinition> ImportDefinitions => _inner.ImportDefinitions;

            public override IDictionary<string, object> Metadata => _inner.Metadata;

            public override ComposablePart CreatePart() => new InterceptingPart(_inner.CreatePart(), _interceptors);

            // The inner definition's text (the part's type name) is kept, so filters that read it still match.
            public override string ToString() => _inner.ToString();
        }

        private sealed class InterceptingPart : ComposablePart, IDisposable
        {
            private readonly ComposablePart _inner;
            private readonly IExportedValueInterceptor[] _interceptors;

            public InterceptingPart(ComposablePart inner, IExportedValueInterceptor[] interceptors)
            {
                _inner = inner;
                _interceptors = interceptors;
            }

            public override IEnumerable<ExportDefinition> ExportDefinitions => _inner.ExportDefinitions;

            public override IEnumerable<ImportDefinition> ImportDefinitions => _inner.ImportDefinitions;

            public override IDictionary<string, object> Metadata => _inner.Metadata;

            public override object GetExportedValue(ExportDefinition definition)
            {
                return _interceptors.Aggregate(_inner.GetExportedValue(definition), (value, interceptor) => interceptor.Intercept(value));
            }

            public override void SetImport(ImportDefinition definition, IEnumerable<Export> exports) => _inner.SetImport(definition, exports);

            public override void Activate() => _inner.Activate();

            public override string ToString() => _inner.ToString();

            public void Dispose() => (_inner as IDisposable)?.Dispose();
        }
    }
}
