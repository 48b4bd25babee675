using System.IO;
using Briteza.Overlays.Core.Logging;
using Briteza.Overlays.Core.Models.Overlays;
using Newtonsoft.Json;

namespace Briteza.Overlays.Core.Models.Providers
{
    /// <summary>
    /// Reads overlay files (.ovl): the <see cref="Overlay"/> as JSON, enums by name.
    /// </summary>
    public class OverlayProvider : IOverlayProvider
    {
        private const string ClassId = nameof(OverlayProvider);

        private readonly ILog _log;

        public OverlayProvider(ILog log)
        {
            _log = log;
        }

        public Overlay Load(string filePath)
        {
            _log.DebugCallerData(ClassId, $"FilePath=[{filePath}]");
            return JsonConvert.DeserializeObject<Overlay>(File.ReadAllText(filePath));
        }
    }
}
