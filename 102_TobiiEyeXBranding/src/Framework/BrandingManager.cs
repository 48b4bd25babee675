/*
 * Finds, verifies and loads a branding plug-in assembly, then exposes objects created from it. A
 * search picks one file matching the "Tobii.EyeX.Branding.*.dlbp" pattern. Before loading it, the
 * code checks that its public key equals this assembly's key and that its strong-name signature
 * verifies. Loading happens lazily on first access to BrandingAssembly and is attempted only once.
 * BrandingConfiguration and BrandingUi first create an IBranding implementation from the
 * assembly's exported types, then ask it for each object, caching only non-null results.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;

namespace Tobii.EyeX.Branding.Framework
{
    public class BrandingManager : IBrandingManager
    {
        private readonly string _preferredBrandingLocation;
        private const string BrandingAssemblySearchPattern = "Tobii.EyeX.Branding.*.dlbp";
        private Type[] _brandingAssemblyTypes;

        private IBrandingConfiguration _brandingConfiguration;
        private IBrandingUi _brandingUi;

        public BrandingManager() {}
        
        /// <summary>
        /// A null or missing location falls back to a search in the directory of the executing
        /// assembly.
        /// </summary>
        public BrandingManager(string preferredBrandingLocation = null)
            : this()
        {
            _preferredBrandingLocation = preferredBrandingLocation;
        }

        private Assembly _brandingAssembly;
        public Assembly BrandingAssembly
        {
            get
            {
                if (_brandingAssembly == null)
                {
                    TryLoadBrandingAssembly();
                }

                // Returns null when no candidate was found. It also returns null on every access
                // after a verification exception, because the load is not tried again.
                return _brandingAssembly == null ? null : _brandingAssembly;
            }
            private set { _brandingAssembly = value; }
        }

        public Action<string> LoggingDelegate { private get; set; }

        private bool _triedToLoadAssembly;

        private IBranding _branding;

        public string BrandingCodeName
        {
            get
            {
                // Reading BrandingAssembly here triggers the lazy load, so the code name is set
                // before it is returned.
                return BrandingAssembly == null ? null : _brandingCodeName;
            }
        }
        private string _brandingCodeName;

        public IBrandingConfiguration BrandingConfiguration
        {
            get { return TryLoadBrandingConfiguration() ? _brandingConfiguration : null; }
        }

        public IBrandingUi BrandingUi
        {
            get { return TryLoadBrandingUi() ? _brandingUi : null; }
        }

        private void TryLoadBrandingAssembly()
        {
            // The flag is set before any work, so a failed or throwing attempt is never repeated.
            if (_triedToLoadAssembly)
            {
                return;
            }

            _triedToLoadAssembly = true;

            var assemblyFileName = GetBrandingAssemblyFileName();
            if (assemblyFileName == null)
            {
                return;
            }
            LogDebug("Found branding assembly candidate: " + assemblyFileName);

            // The file is kept open with read-only sharing from the checks until the bytes are read,
            // so it cannot be written, deleted or replaced in between.
            using (var assemblyStream = new FileStream(assemblyFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var currentAssemblyName = Assembly.GetExecutingAssembly().GetName();
                var brandingAssemblyName = AssemblyName.GetAssemblyName(assemblyFileName);

                // Both checks throw VerificationException and run before Assembly.Load, so an
                // assembly that fails them is never loaded.
                VerifyAssemblyKey(currentAssemblyName, brandingAssemblyName);
                VerifyAssemblySignature(assemblyFileName);
                LogDebug("Branding assembly validated");

                // The assembly is loaded from the bytes read through the same stream, not from the
                // path.
                BrandingAssembly = Assembly.Load(new BinaryReader(assemblyStream).ReadBytes((int)assemblyStream.Length));
            }
            LogDebug("Branding assembly loaded successfully");

            ExtractBrandingCodeName(assemblyFileName);
        }

        /// <summary>
        /// A preferred path that is an existing file is returned as is, even when its name does not
        /// match the pattern. A preferred directory is searched instead of the default one.
        /// </summary>
        private string GetBrandingAssemblyFileName()
        {
            string bestSearchPath = null;
            if (_preferredBrandingLocation != null)
            {
                if (File.Exists(_preferredBrandingLocation))
                {
                    return _preferredBrandingLocation;
                }
                else if (Directory.Exists(_preferredBrandingLocation))
                {
                    bestSearchPath = _preferredBrandingLocation;
                }
            }

            if (bestSearchPath == null)
            {
                bestSearchPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().Location).LocalPath);
            }

            var brandingAssemblyCandidates = Directory.GetFiles(bestSearchPath, BrandingAssemblySearchPattern);
            if (brandingAssemblyCandidates.Length == 0)
            { 
                LogDebug("Branding assembly not found by pattern: " + BrandingAssemblySearchPattern + " in: " + bestSearchPath);
                return null;
            }

            // When several files match, the first entry that Directory.GetFiles returns is used.
            return brandingAssemblyCandidates.First();
        }

        private void VerifyAssemblyKey(AssemblyName currentAssemblyName, AssemblyName otherAssemblyName)
        {
            var myKey = currentAssemblyName.GetPublicKey();
            var theirKey = otherAssemblyName.GetPublicKey();

            // Compares the two public keys byte by byte, so both assemblies must have been signed
            // with the same key.
            if (!myKey.SequenceEqual(theirKey))
            {
                throw new VerificationException("Branding assembly public key not verified");
            }
        }

        [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool StrongNameSignatureVerificationEx(string wszFilePath,
            [MarshalAs(UnmanagedType.U1)] bool fForceVerification,
            [MarshalAs(UnmanagedType.U1)] ref bool pfWasVerified);

        private static void VerifyAssemblySignature(string assemblyFileName)
        {
            var wasVerified = false;
            // Passing true for fForceVerification checks the signature even if verification
            // skipping is registered for the assembly. Both the return value and wasVerified must
            // be true.
            if (!StrongNameSignatureVerificationEx(Path.GetFullPath(assemblyFileName), true, ref wasVerified) || !wasVerified)
            {
                throw new VerificationException("Branding assembly signature not verified");
            }
        }

        private bool TryLoadBranding()
        {
            if (_branding != null)
                return true;

            _branding = LoadTypeImplementingInterfaceFromAssembly<IBranding>();

            return _branding != null;
        }

        /// <summary>
        /// A null configuration is not cached, so the next call asks the IBranding instance again.
        /// </summary>
        private bool TryLoadBrandingConfiguration()
        {
            if (_brandingConfiguration != null)
                return true;

            // TryLoadBranding returns false when the assembly did not load or has no concrete
            // IBranding implementation.
            if ((_branding == null) && !TryLoadBranding())
                return false;

            _brandingConfiguration = _branding.GetBrandingConfiguration();
            if (_brandingConfiguration == null)
                return false;

            return true;
        }

        /// <summary>
        /// This follows the same caching and retry rules as TryLoadBrandingConfiguration, but for
        /// the UI object.
        /// </summary>
        private bool TryLoadBrandingUi()
        {
            if (_brandingUi != null)
                return true;
            
            if ((_branding == null) && !TryLoadBranding())
                return false;

            _brandingUi = _branding.GetBrandingUi();
            if (_brandingUi == null)
                return false;

            return true;
        }

        private void LogDebug(string message)
        {
            if (LoggingDelegate != null)
                LoggingDelegate(message);
        }

        /// <summary>
        /// Returns default(T) when there is no assembly or no match. Otherwise it creates the first
        /// exported, non-abstract, non-interface type that implements T, which requires a public
        /// parameterless constructor.
        /// </summary>
        private T LoadTypeImplementingInterfaceFromAssembly<T>()
        {
            if (BrandingAssembly == null)
                return default(T);

            var searchedType = typeof (T);

            if (_brandingAssemblyTypes == null)
                _brandingAssemblyTypes = BrandingAssembly.GetExportedTypes();

            var implementationTypeInAssembly = _brandingAssemblyTypes.Where(type => !type.IsInterface && !type.IsAbstract)
                .FirstOrDefault(type => type.GetInterface(searchedType.FullName) != null);
            if (implementationTypeInAssembly == null)
                return default(T);

            return (T)Activator.CreateInstance(implementationTypeInAssembly);
        }

        private void ExtractBrandingCodeName(string assemblyFileName)
        {
            // Example: "Tobii.EyeX.Branding.Foo.dlbp" matches
            // ^Tobii\.EyeX\.Branding\.(.*?)\.dlbp$, and "$1" gives "Foo". A file name that does
            // not match the pattern is left unchanged.
            var searchPatternRegex = "^" + Regex.Escape(BrandingAssemblySearchPattern).Replace(@"\*", "(.*?)") + "$";

            _brandingCodeName = Regex.Replace(Path.GetFileName(assemblyFileName), searchPatternRegex, "$1");
        }
    }
}
