/*
 * A MEF catalog that admits only assemblies from one folder that pass two checks. The constructor
 * checks each file in that folder. It keeps those whose public key equals one of the trusted keys
 * and whose strong-name signature verifies through the native runtime call. Each kept file becomes
 * an AssemblyCatalog inside a private aggregate, and Parts and GetExports simply delegate to that
 * aggregate. The folder is scanned only once, during construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Tobii.Service.Plugin
{
    public class StrongNameCatalog : ComposablePartCatalog
    {
        private readonly AggregateCatalog _aggregateCatalog = new AggregateCatalog();

        public StrongNameCatalog(string path, params byte[][] trustedKeys)
        {
            // GetFiles returns top-level files of any extension, so files that are not assemblies
            // are filtered out by the steps below.
            foreach (var dllPath in Directory.GetFiles(path))
            {
                AssemblyName assemblyName = null;
                try
                {
                    // Files that are not managed assemblies make this throw, and the file is then
                    // skipped with assemblyName left null.
                    assemblyName = AssemblyName.GetAssemblyName(dllPath);
                }
                catch (ArgumentException) { }
                catch (BadImageFormatException) { }

                if (assemblyName == null)
                {
                    continue;
                }

                // An assembly that declares no public key cannot match a trusted key and is
                // skipped.
                if (assemblyName.GetPublicKey() == null)
                {
                    continue;
                }

                bool trusted = false;
                // With no trusted keys passed, trusted stays false and no file is admitted.
                foreach (var trustedKey in trustedKeys)
                {
                    if (assemblyName.GetPublicKey().SequenceEqual(trustedKey))
                    {
                        trusted = true;
                        break;
                    }
                }

                // The key comparison short-circuits first, so the native signature check runs only
                // on files whose key already matches.
                if (trusted && IsSignatureValid(dllPath))
                {
                    _aggregateCatalog.Catalogs.Add(new AssemblyCatalog(dllPath));
                }
            }
        }

        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StrongNameSignatureVerificationEx(
            string wszFilePath,
            [MarshalAs(UnmanagedType.U1)] bool fForceVerification,
            [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);

        // Checks that the file's strong-name signature was made with the key it declares,
        // ignoring any machine-wide verification skip entries.
        private static bool IsSignatureValid(string filePath)
        {
            bool wasVerified = false;
            // Both the call's result and the out flag must be true before the file is accepted.
            return StrongNameSignatureVerificationEx(filePath, true, ref wasVerified) && wasVerified;
        }

        /// <summary>
        /// Delegating to the aggregate exposes only the parts from assemblies admitted by the
        /// constructor.
        /// </summary>
        public override IQueryable<ComposablePartDefinition> Parts => _aggregateCatalog.Parts;

        public override IEnumerable<Tuple<ComposablePartDefinition, ExportDefinition>> GetExports(ImportDefinition definition)
        {
            return _aggregateCatalog.GetExports(definition);
        }
    }
}
