/*
 * Builds a MEF catalog that finds plugin assemblies beside the executing assembly, lets callers
 * limit or exclude which implementations satisfy an interface contract, and passes exported values
 * through a chain of caller-supplied functions. The parameterless constructor uses a process-wide
 * catalog list built once by scanning files, keeping only managed assemblies marked with
 * ContainsExportsAttribute. Each constructor wraps its sources in an InterceptingCatalog that
 * calls back into this class with exported values. GetExports narrows the base results first by
 * the include filters, then by the exclude filters, both keyed by contract name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using MefContrib.Hosting.Interception;
using MefContrib.Hosting.Interception.Configuration;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Common.Ioc
{
    public class ConfigurableCatalog : AggregateCatalog, IExportedValueInterceptor
    {
        /// <summary>
        /// Shared by all instances; filled on the first parameterless construction and reused
        /// afterwards, so the directory is scanned once per process.
        /// </summary>
        private static ComposablePartCatalog[] _cachedCatalogs;

        /// <summary>
        /// Keyed by interface full name, which the filters compare against the import's contract
        /// name; values are the implementation types allowed for that contract.
        /// </summary>
        private readonly Dictionary<string, Type[]> _typeFilters = new Dictionary<string, Type[]>();
        private readonly Dictionary<string, Type[]> _excludeTypeFilters = new Dictionary<string, Type[]>();
        /// <summary>
        /// Applied in insertion order by Intercept.
        /// </summary>
        private readonly List<Func<object, object>> _interceptionBehaviors = new List<Func<object, object>>();

        public ConfigurableCatalog() : this(GetAssemblyCatalogs())
        {
        }

        private static ComposablePartCatalog[] GetAssemblyCatalogs()
        {
            if (_cachedCatalogs == null)
            {
                _cachedCatalogs = CreateCachedCatalogs();
            }

            return _cachedCatalogs;
        }

        private static ComposablePartCatalog[] CreateCachedCatalogs()
        {
            // Lets the reflection-only loads below resolve referenced assemblies, which the
            // reflection-only context does not do by itself; registered only when the cache is
            // built.
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += (sender, args) => Assembly.ReflectionOnlyLoad(args.Name);

            // Get files that contains dlls in directory.
            var directory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory;
            // Files matching all three patterns in the executing assembly's directory are
            // flattened into one sequence; each failed load yields null and is dropped before the
            // catalogs are aggregated.
            var catalog = new AggregateCatalog(new[] { "Tobii.EyeX.*.dll", "Tobii.Oem.*.dll", "Tobii.EyeX.Engine.exe"}
                    .SelectMany(searchPattern => directory.GetFiles(searchPattern)) // Flattening the file names that match search pattern.
                    .Select(file =>
                            {
                                Assembly assembly;

                                // Trying to load the assembly for file, null will be returned if not successful.
                                return TryLoadAssembly(file.FullName, out assembly) ? new AssemblyCatalog(assembly) : null;
                            })
                        .Where(a => a != null)); // Filtering out all assemblies that failed to load.

            // One-element array handed to the params constructor, which wraps it.
            return new ComposablePartCatalog[] { catalog };
        }

        private static bool TryLoadAssembly(string filePath, out Assembly assembly)
        {
            try
            {
                // Native DLLs in the folder would make reflection-only loading throw, so they are
                // screened out first by reading the PE headers.
                if (!IsManagedAssembly(filePath))
                {
                    assembly = null; // Unmanaged, not possible to examine with reflection.
                    return false;
                }

                var inspectionAssembly = Assembly.ReflectionOnlyLoadFrom(filePath);
                if (inspectionAssembly != null)
                {
                    // Attributes are matched by full name because types seen in the
                    // reflection-only context are not equal to the normally loaded ones, so
                    // comparing Type objects would not match.
                    var hasExports = CustomAttributeData.GetCustomAttributes(inspectionAssembly)
                        .Any(data => data.AttributeType.FullName == typeof(ContainsExportsAttribute).FullName);

                    if (hasExports)
                    {
                        // Only assemblies marked as containing exports are loaded for execution.
                        assembly = Assembly.LoadFrom(filePath);
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // Reached for assemblies without the attribute and after any exception, such as an
            // unreadable file.
            assembly = null;
            return false;
        }

        public ConfigurableCatalog(params ComposablePartCatalog[] sourceCatalogs)
        {
            // Sources are merged first, then wrapped so exported values reach Intercept on this
            // instance before being returned.
            var aggregateCatalog = new AggregateCatalog(sourceCatalogs);

            var configuration = new InterceptionConfiguration();
            configuration.AddInterceptor(this);

            var interceptingCatalog = new InterceptingCatalog(aggregateCatalog, configuration);
            // The intercepting catalog added here is what base.GetExports reads through.
            this.Catalogs.Add(interceptingCatalog);
        }

        public void LimitExports(Type interfaceType, params Type[] acceptedTypes)
        {
            foreach (var type in acceptedTypes)
            {
                // Accepts subclasses or implementers; the interface itself or an unrelated type
                // throws before anything is recorded.
                if (!(type.IsSubclassOf(interfaceType) || type.GetInterface(interfaceType.FullName) != null))
                {
                    throw new ArgumentException(string.Format("{0} does not derive from {1}", type.FullName, interfaceType.FullName), "acceptedTypes");
                }
            }

            // Dictionary.Add throws if the same interface is limited twice. For example, limiting
            // Ns.IFoo to Ns.FooA keeps only parts named Ns.FooA for imports whose contract name is
            // Ns.IFoo.
            _typeFilters.Add(interfaceType.FullName, acceptedTypes);
        }

        public void LimitExports<TInterface>(params Type[] acceptedTypes)
        {
            LimitExports(typeof(TInterface), acceptedTypes);
        }

        public void LimitExports<TInterface, TImpl1>()
        {
            LimitExports(typeof(TInterface), new[] { typeof(TImpl1) });
        }

        public void LimitExports<TInterface, TImpl1, TImpl2>()
        {
            LimitExports(typeof(TInterface), new[] { typeof(TImpl1), typeof(TImpl2) });
        }

        public void LimitExports<TInterface, TImpl1, TImpl2, TImpl3>()
        {
            LimitExports(typeof(TInterface), new[] { typeof(TImpl1), typeof(TImpl2), typeof(TImpl3) });
        }

        public void LimitExports<TInterface, TImpl1, TImpl2, TImpl3, TImpl4>()
        {
            LimitExports(typeof(TInterface), new[] { typeof(TImpl1), typeof(TImpl2), typeof(TImpl3), typeof(TImpl4) });
        }

        public void ExcludeExports(Type interfaceType, params Type[] excludedTypes)
        {
            foreach (var type in excludedTypes)
            {
                if (!(type.IsSubclassOf(interfaceType) || type.GetInterface(interfaceType.FullName) != null))
                {
                    throw new ArgumentException(type.FullName + " does not derive from " + interfaceType.FullName, "excludedType");
                }
            }

            // Without a full name there is no key, so nothing is recorded.
            if (interfaceType != null && interfaceType.FullName != null)
            {
                _excludeTypeFilters.Add(interfaceType.FullName, excludedTypes);
            }
        }

        public void ExcludeExports<TInterface, TImpl1>()
        {
            ExcludeExports(typeof(TInterface), new[] { typeof(TImpl1) });
        }

        public void AddInterceptionBehavior(Func<object, object> interceptionBehavior)
        {
            _interceptionBehaviors.Add(interceptionBehavior);
        }

        #region Overrides of AggregateCatalog

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            try
            {
                // Include filtering runs before exclusion, so a type both accepted and excluded is
                // dropped. Both filters are deferred Where clauses that run when the caller
                // enumerates.
                var exports = base.GetExports(definition);
                exports = FilterExportsByType(definition, exports);
                exports = ExcludeExportsByType(definition, exports);
                return exports;
            }
            // This exception can be thrown when loading exported plugins compiled against a newer set of assemblies that doesn't match our own assemblies.
            catch (ReflectionTypeLoadException ex)
            {
                // Each loader exception is logged separately, then the original exception is
                // rethrown with its stack intact.
                foreach (var e in ex.LoaderExceptions)
                {
                    this.LogError("Loader exception when trying to get exports for: " + definition.ContractName, e);
                }
                throw;
            }
        }

        private IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> FilterExportsByType(ImportDefinition definition, IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> exports)
        {
            Type[] acceptedTypes;
            if (!_typeFilters.TryGetValue(definition.ContractName, out acceptedTypes))
            {
                return exports;
            }

            exports = exports.Where(export =>
            {
                // The part definition's string form is compared with each type's FullName by exact
                // string equality.
                var implTypeName = export.Item1.ToString();
                return acceptedTypes.Any(type => string.Equals(type.FullName, implTypeName));
            });
            return exports;
        }

        private IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> ExcludeExportsByType(ImportDefinition definition, IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> exports)
        {
            Type[] acceptedTypes;
            if (!_excludeTypeFilters.TryGetValue(definition.ContractName, out acceptedTypes))
            {
                return exports;
            }

            exports = exports.Where(export =>
            {
                var implTypeName = export.Item1.ToString();
                // Negated match: parts named like any excluded type are removed, all others pass.
                return !acceptedTypes.Any(type => string.Equals(type.FullName, implTypeName));
            });
            return exports;
        }

        #endregion

        #region Implementation of IExportedValueInterceptor

        object IExportedValueInterceptor.Intercept(object value)
        {
            // Each behavior receives the previous result: with behaviors f then g the import gets
            // g(f(value)); with none registered, value is returned unchanged.
            return _interceptionBehaviors.Aggregate(value, (current, behavior) => behavior(current));
        }

        #endregion

        private static bool IsManagedAssembly(string fileName)
        {
            using (Stream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            using (var binaryReader = new BinaryReader(fileStream))
            {
                // Too short to hold the 4-byte pointer at 0x3C, so not treated as a PE image.
                if (fileStream.Length < 64)
                {
                    return false;
                }

                //PE Header starts @ 0x3C (60). Its a 4 byte header.
                fileStream.Position = 0x3C;
                var peHeaderPointer = binaryReader.ReadUInt32();
                if (peHeaderPointer == 0)
                {
                    // A zero pointer is read as 0x80 rather than rejected.
                    peHeaderPointer = 0x80;
                }

                // Ensure there is at least enough room for the following structures:
                //     24 byte PE Signature & Header
                //     28 byte Standard Fields         (24 bytes for PE32+)
                //     68 byte NT Fields               (88 bytes for PE32+)
                // >= 128 byte Data Dictionary Table
                if (peHeaderPointer > fileStream.Length - 256)
                {
                    // For example, a 300-byte file with pointer 0x80 (128) is rejected, since 128
                    // > 300 - 256 = 44.
                    return false;
                }

                // Check the PE signature.  Should equal 'PE\0\0'.
                fileStream.Position = peHeaderPointer;
                var peHeaderSignature = binaryReader.ReadUInt32();
                if (peHeaderSignature != 0x00004550)
                {
                    return false;
                }

                // skip over the PEHeader fields
                fileStream.Position += 20;

                const ushort PE32 = 0x10b;
                const ushort PE32Plus = 0x20b;

                // Read PE magic number from Standard Fields to determine format.
                var peFormat = binaryReader.ReadUInt16();
                // Only the 32-bit and 64-bit optional header kinds are handled; they place the
                // data dictionary at different offsets, chosen below.
                if (peFormat != PE32 && peFormat != PE32Plus)
                {
                    return false;
                }

                // Read the 15th Data Dictionary RVA field which contains the CLI header RVA.
                // When this is zero, it means the assembly is unmanaged.
                ushort offsetToDataDictionary = (ushort)(peHeaderPointer + (peFormat == PE32 ? 232 : 248));
                fileStream.Position = offsetToDataDictionary;

                return binaryReader.ReadUInt32() != 0;
            }
        }
    }
}
