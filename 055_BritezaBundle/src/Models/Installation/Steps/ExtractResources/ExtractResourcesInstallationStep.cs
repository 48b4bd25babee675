/*
 * Writes the resources embedded in the running assembly into the bundle resources folder as
 * separate files. The constructor collects and logs their names with the App namespace prefix
 * stripped; Start rebuilds each full manifest name from the short name, creates or overwrites the
 * target file, and raises one progress event per resource before a final completed or failed
 * event. Rollback removes the resources folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Utils.Extensions;

namespace Briteza.Bundle.Models.Installation.Steps.ExtractResources
{
    public class ExtractResourcesInstallationStep : InstallationStepBase
    {
        private readonly Assembly _assembly;

        public ExtractResourcesInstallationStep(ILogger logger,
                                                InstallationPhase phase = InstallationPhase.Preparing) : base(logger, phase)
        {
            _assembly = Assembly.GetExecutingAssembly();

            var resourcesNames = _assembly.GetManifestResourceNames().ToList();
            // The App namespace's .g.resources entry is excluded, so it is never extracted.
            resourcesNames.Remove(typeof(App).Namespace + ".g.resources");

            // Strips the namespace plus dot, e.g. manifest name 'Ns.setup.msi' becomes
            // 'setup.msi'; the query is lazy and re-runs over the list on each enumeration.
            ResourcesNames = resourcesNames.Select(resourceName => resourceName.Replace(typeof(App).Namespace + ".", string.Empty));

            foreach (var resourceName in ResourcesNames)
            {
                Logger.Information("Bundle contains embedded resource: " + resourceName);
            }
        }

        public IEnumerable<string> ResourcesNames { get; }

        public override void Start()
        {
            Logger.Information("Starting.");

            // With no resources the step fails at once instead of completing with an empty folder.
            if (!ResourcesNames.Any())
            {
                Logger.Error("Bundle has no resources to extract.");
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.ExtractResourcesNoResources));
                return;
            }

            try
            {
                var resourcesFolderPath = Config.Paths.BundleResourcesFolderPath;

                resourcesFolderPath.CreateDirectory();

                foreach (var resourceName in ResourcesNames)
                {
                    var savePath = Path.Combine(resourcesFolderPath, resourceName);

                    using (var fs = new FileStream(savePath, FileMode.Create, FileAccess.Write))
                    {
                        // The manifest name is rebuilt by re-adding the prefix stripped in the
                        // constructor; if no stream is found, res is null, nothing is copied and
                        // the file created above stays empty.
                        using (var res = _assembly.GetManifestResourceStream(typeof(App).Namespace + "." + resourceName))
                        {
                            // Progress is raised before the copy, so a listener sees the resource
                            // name even if copying it then throws.
                            RaiseProgress(new InstallationStepProgressEventArgs(this, new[] {resourceName}));
                            Logger.Information($"Extracting resource: " +
                                               $"[Resource = {resourceName}, Destination = {savePath}]");
                            res?.CopyTo(fs);
                        }
                    }
                }

                Logger.Information("Done.");
                RaiseCompleted(new InstallationStepCompletedEventArgs(this));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to extract resources!", e);
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.ExtractResourcesUnknown, null, e));
            }
        }

        public override void Rollback()
        {
            Logger.Information("Rolling back.");

            var folderPath = Config.Paths.BundleResourcesFolderPath;

            try
            {
                Logger.Information("Deleting resource folder: " + folderPath);
                // Errors while deleting are logged and swallowed, so Rollback returns normally and
                // still logs Done.
                folderPath.DeleteDirectory(true);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to rollback, could not delete directory: " + folderPath, e);
            }

            Logger.Information("Done.");
        }
    }
}
