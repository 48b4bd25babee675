/*
 * Prerequisite step that fails the installation when the machine-level PROCESSOR_ARCHITECTURE
 * variable starts with "ARM", ignoring case. Start reports its outcome only by raising Failed or
 * Completed. A blank value or any exception gives CheckCpuUnknown, unless continueOnError makes
 * the step complete instead.
 */
using System;
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;

namespace Briteza.Bundle.Models.Installation.Steps.Prerequisites
{
  public class CheckCpuIsArmInstallationStep : InstallationStepBase
  {
    private readonly Boolean _continueOnError;
    
    public CheckCpuIsArmInstallationStep(ILogger logger, Boolean continueOnError, InstallationPhase phase = InstallationPhase.Preparing) : base(logger, phase)
    {
      _continueOnError = continueOnError;
    }

    public override void Start()
    {
      Logger.Information("Starting.");

      try
      {
        Logger.Information("Checking if the CPU is ARM.");

        // Reads the machine-scope value, not the current process environment.
        var result = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
        
        Logger.Information($"CPU is {result}");
        
        // Blank covers null, empty and whitespace-only results.
        if (String.IsNullOrWhiteSpace(result))
        {
          Logger.Warning("Environment variable %PROCESSOR_ARCHITECTURE% returned null!");

          if (!_continueOnError)
          {
            RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckCpuUnknown, null, null));
          }
          else
          {
            RaiseCompleted(new InstallationStepCompletedEventArgs(this));            
          }
          
          return;
        }

        // For example, "ARM64" or "arm" matches and fails the step, while "AMD64" or "x86" goes on
        // to completion. continueOnError is not consulted here, so an ARM CPU always fails.
        if (result.StartsWith("ARM", StringComparison.OrdinalIgnoreCase))
        {
          Logger.Information("Running on ARM CPU!");
          
          RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckCpuIsArmCpu, null, null));
          return;
        }
        
        Logger.Information("Not running on ARM CPU!");
        Logger.Information("Done.");

        RaiseCompleted(new InstallationStepCompletedEventArgs(this));
      }
      catch (Exception ex)
      {
        Logger.Error("Failed to check if CPU is ARM!", ex);
        
        if (!_continueOnError)
        {
          RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.CheckCpuUnknown, null, ex));
        }
        else
        {
          RaiseCompleted(new InstallationStepCompletedEventArgs(this));            
        }
      }
    }

    /// <summary>
    /// Start only reads and logs, so nothing needs undoing.
    /// </summary>
    public override void Rollback()
    {
      Logger.Information("Rolling back.");
      Logger.Information("Nothing to roll back.");
      Logger.Information("Done.");
    }
  }
}
