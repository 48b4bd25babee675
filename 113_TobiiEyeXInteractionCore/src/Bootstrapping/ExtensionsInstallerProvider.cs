/*
 * Loads a Windsor installer from a DLL that sits next to the executing assembly, and falls back to
 * an empty installer when that fails. GetInstaller asks GetExtensionsDllPath for the path, which
 * is returned only after a strong-name check passes. It then loads the assembly, scans its types
 * and creates the first one that implements IWindsorInstaller. A missing path, a failed check, a
 * type-load error or no matching type is logged through the error reporter and ends in an
 * EmptyInstaller rather than null.
 */
namespace Tobii.EyeX.Interaction.Core.Bootstrapping
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Text;

  using Castle.MicroKernel.Registration;

  using Tobii.Tech.NETCommon.Logging;

  /// <summary>
  /// Provides a installer by loading it from the extensions DLL.
  /// </summary>
  public static class ExtensionsInstallerProvider
  {
    /// <summary>
    /// File name only; GetExtensionsDllPath joins it to the directory of the executing assembly,
    /// not the working directory.
    /// </summary>
    private static string Extensions2DllName = "Tobii.EyeX.Interaction.Extensions2.dll";
    
    /// <summary>
    /// Tries to find an <see cref="IWindsorInstaller"/> in the extensions dll and returns an
    /// instance of the first one found or an <see cref="EmptyInstaller"/> if no such type
    /// is found.
    /// </summary>
    /// <param name="errorReporter">The error reporter.</param>
    /// <returns>An instance of the first installer found or an <see cref="EmptyInstaller"/> if not installer is found.</returns>
    public static IWindsorInstaller GetInstaller(object errorReporter)
    {
      // Declared outside the try so that both catch blocks can put the path in their messages; it
      // stays empty if the failure comes before the path is known.
      var extensionDllPath = string.Empty;
      try
      {
        extensionDllPath = GetExtensionsDllPath(errorReporter);
        if (string.IsNullOrEmpty(extensionDllPath))
        {
          errorReporter.LogError("No extensions dll found");
          return new EmptyInstaller();
        }

        var extensionDll = Assembly.LoadFrom(extensionDllPath);
        errorReporter.LogInfo("extensions dll loaded: " + extensionDllPath);

        // GetTypes throws ReflectionTypeLoadException when any type in the assembly cannot be
        // loaded, and the first catch below reports that case in detail.
        foreach (var type in extensionDll.GetTypes())
        {
          // Types are matched by the interface's full name, and the first one that CreateInstance
          // turns into an IWindsorInstaller is returned, so type order decides the winner when
          // there are several. If CreateInstance throws, for example on a type without a
          // parameterless constructor, the general catch ends the scan.
          if (type.GetInterface(typeof(IWindsorInstaller).FullName) != null)
          {
            var componentInstaller = extensionDll.CreateInstance(type.FullName) as IWindsorInstaller;
            if (componentInstaller != null)
            {
              errorReporter.LogInfo("Extensions dll installer found in: " + extensionDllPath);
              return componentInstaller;
            }
          }
        }
      }
      catch (ReflectionTypeLoadException reflecionTypeLoadException)
      {
        var errorMessageBuilder = new StringBuilder();
        // Each loader exception is written on its own line, because the exception text alone does
        // not show which types failed to load.
        errorMessageBuilder.AppendLine("Get types exception: " + extensionDllPath + Environment.NewLine + reflecionTypeLoadException);
        errorMessageBuilder.AppendLine("inner exception: " + (reflecionTypeLoadException.InnerException == null ? "<null>" : reflecionTypeLoadException.InnerException.ToString()));
        errorMessageBuilder.AppendLine("loader exceptions: " + (reflecionTypeLoadException.LoaderExceptions == null ? "<null>" : reflecionTypeLoadException.LoaderExceptions.Length.ToString()));
        if (reflecionTypeLoadException.LoaderExceptions != null)
        {
          for (var i = 0; i < reflecionTypeLoadException.LoaderExceptions.Length; i++)
          {
            errorMessageBuilder.AppendLine("loader exception #" + i + ": " + (reflecionTypeLoadException.LoaderExceptions[i] == null ? "<null>" : reflecionTypeLoadException.LoaderExceptions[i].ToString()));
          }
        }

        errorReporter.LogError(errorMessageBuilder.ToString());
      }
      catch (Exception e)
      {
        errorReporter.LogError("Failed to load installer for extensions from assembly: " + extensionDllPath + Environment.NewLine + e);
      }

      return new EmptyInstaller();
    }

    /// <summary>
    /// Returns the full path, or an empty string when the path cannot be built or the strong-name
    /// check rejects the file; exceptions inside the try are logged and become an empty result.
    /// </summary>
    private static string GetExtensionsDllPath(object errorReporter)
    {
      var extensionsDllPath = string.Empty;

      try
      {
        // Path.Combine throws ArgumentNullException if GetDirectoryName returns null, and the
        // catch below turns that into an empty result.
        extensionsDllPath = Path.Combine(
          Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
          Extensions2DllName);

        if (string.IsNullOrEmpty(extensionsDllPath))
        {
          errorReporter.LogError("No extensions dll found!");
          return string.Empty;
        }

        // The path is handed back only after StrongNameChecker accepts the file, so GetInstaller
        // loads nothing along this route that failed the check.
        if (!StrongNameChecker.IsTobiiSignedAssembly(extensionsDllPath, errorReporter))
        {
          errorReporter.LogError("Extensions dll is not signed by Tobii!");
          return string.Empty;
        }
      }
      catch (Exception e)
      {
        errorReporter.LogError("Failed to get extensions dll path", e);
        return string.Empty;
      }

      return extensionsDllPath;
    }
  }
}
