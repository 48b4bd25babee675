/*
 * Answers state queries about version information for the engine and six installed components. The
 * constructor maps each component name to its state path and creates a system-information source.
 * GetState checks the requested path against the grouped "engine.info" and "engine.info.internal"
 * paths, then the two engine-version aliases, then each component path. It returns a completed
 * task holding a state bag, or holding null when nothing matches. Component versions come from the
 * system-information lookup, with a missing version reported as an empty string.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Core
{
    public class EngineVersionProvider : IStateProvider
    {
        private readonly ISystemInformation _systemInformation;
        private const string EyeXInteractionName = "EyeXInteraction";
        private const string EyeXControllerDriverName = "IS3Driver";
        private const string TobiiUsbServiceName = "TobiiUSBService";
        private const string TobiiServiceName = "TobiiService";
        private const string EyeXConfigName = "EyeXConfig";
        private const string EyeXBundleName = "EyeXBundle";

        private readonly Dictionary<string, PropertyPath> _applicationStatePaths;

        public EngineVersionProvider(ISystemInformationFactory systemInformationFactory)
        {
            // The keys are the names passed to the version lookup, and the values are the full
            // state paths. The leaf of each path is used as the entry name inside the grouped
            // bags.
            _applicationStatePaths = new Dictionary<string, PropertyPath>
            {
                { EyeXInteractionName, new PropertyPath("engine.info.internal.tobiieyexinteractionversion") },
                { EyeXControllerDriverName, new PropertyPath("engine.info.internal.tobiieyexcontrollerdriverversion") },
                { TobiiUsbServiceName, new PropertyPath("engine.info.internal.tobiiusbserviceversion") },
                { TobiiServiceName, new PropertyPath("engine.info.internal.tobiiserviceversion") },
                { EyeXConfigName, new PropertyPath("engine.info.internal.tobiieyexconfigversion") },
                { EyeXBundleName, new PropertyPath("engine.info.internal.tobiieyexbundleversion") },

            };
            _systemInformation = systemInformationFactory.CreateSystemInformation();
        }
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            // The grouped bag holds the engine's own version under "version" plus one entry per
            // component.
            if (pathToState.Equals((PropertyPath)"engine.info"))
            {
                var value = new PropertyBagBuilder();
                value.Add("version", Version);
                value.Add(_applicationStatePaths[TobiiServiceName].Leaf().Path, GetVersionOfApp(TobiiServiceName));
                value.Add(_applicationStatePaths[TobiiUsbServiceName].Leaf().Path, GetVersionOfApp(TobiiUsbServiceName));
                value.Add(_applicationStatePaths[EyeXControllerDriverName].Leaf().Path, GetVersionOfApp(EyeXControllerDriverName));
                value.Add(_applicationStatePaths[EyeXInteractionName].Leaf().Path, GetVersionOfApp(EyeXInteractionName));
                value.Add(_applicationStatePaths[EyeXConfigName].Leaf().Path, GetVersionOfApp(EyeXConfigName));
                value.Add(_applicationStatePaths[EyeXBundleName].Leaf().Path, GetVersionOfApp(EyeXBundleName));
                return Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, value.Build()));
            }

            // This is the same set of component entries as above, but without the engine's own
            // version.
            if (pathToState.Equals((PropertyPath)"engine.info.internal"))
            {
                var value = new PropertyBagBuilder();
                value.Add(_applicationStatePaths[TobiiServiceName].Leaf().Path, GetVersionOfApp(TobiiServiceName));
                value.Add(_applicationStatePaths[TobiiUsbServiceName].Leaf().Path, GetVersionOfApp(TobiiUsbServiceName));
                value.Add(_applicationStatePaths[EyeXControllerDriverName].Leaf().Path, GetVersionOfApp(EyeXControllerDriverName));
                value.Add(_applicationStatePaths[EyeXInteractionName].Leaf().Path, GetVersionOfApp(EyeXInteractionName));
                value.Add(_applicationStatePaths[EyeXConfigName].Leaf().Path, GetVersionOfApp(EyeXConfigName));
                value.Add(_applicationStatePaths[EyeXBundleName].Leaf().Path, GetVersionOfApp(EyeXBundleName));
                return Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, value.Build()));
            }

            // Two separate paths both resolve to the engine's assembly version.
            if (pathToState.Equals((PropertyPath)"engine.info.version") || pathToState.Equals((PropertyPath)"engineVersion"))
            {
                return Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, Version));
            }

            // A single component's path is answered with that component's version, found by a
            // linear search over the six entries.
            foreach (var state in _applicationStatePaths)
            {
                if (pathToState.Equals(state.Value))
                {
                    return Task.FromResult<IStateBag>(StateBag.CreateForValue(pathToState, _systemInformation.GetVersionOfApp(state.Key) ?? ""));
                }
            }

            // An unrecognised path yields a task whose result is null, not a null task, so callers
            // must check the bag itself.
            return Task.FromResult((IStateBag)null);
        }

        private string GetVersionOfApp(string applicationName)
        {
            return _systemInformation.GetVersionOfApp(applicationName) ?? "";
        }

        /// <summary>
        /// The version is read from the executing assembly's name on every access.
        /// </summary>
        private static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// A new list is built on each read, and it names only the two paths listed, not every path
        /// GetState answers.
        /// </summary>
        public IEnumerable<PropertyPath> ProvidesPaths => new List<PropertyPath>
        {
            (PropertyPath)"engineVersion",
            (PropertyPath)"engine.info"
        };
    }
}
