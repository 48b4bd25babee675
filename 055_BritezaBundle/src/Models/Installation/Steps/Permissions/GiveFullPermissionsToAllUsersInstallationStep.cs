/*
 * An installation step that gives the world SID (Everyone) full control of a target path,
 * inherited by the folders and files below it. Rollback removes that same rule. Start first checks
 * that the target exists as a file or a directory. A missing target either completes the step
 * quietly or fails it with PermissionsTargetNotFound, depending on _skipIfTargetNotFound. If
 * applying the rule throws, the step fails with PermissionsUnknown. Rollback only logs its errors
 * and never raises an event.
 */
using Briteza.Bundle.Models.Installation.Steps.EventArgs;
using Briteza.Bundle.Models.Logging;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Briteza.Bundle.Models.Installation.Steps.Permissions
{
    public class GiveFullPermissionsToAllUsersInstallationStep : InstallationStepBase
    {
        private readonly string _targetPath;
        private readonly bool _skipIfTargetNotFound;
        /// <summary>
        /// Built once in the constructor, so Rollback removes exactly the rule that Start added.
        /// </summary>
        private readonly FileSystemAccessRule _fullAccessRule;

        public GiveFullPermissionsToAllUsersInstallationStep(ILogger logger, InstallationPhase phase,
            string targetPath, bool skipIfTargetNotFound) : base(logger, phase)
        {
            _targetPath = targetPath;
            _skipIfTargetNotFound = skipIfTargetNotFound;
            // ContainerInherit and ObjectInherit carry the rule down to subdirectories and files.
            // PropagationFlags.None means it also applies to the target itself.
            _fullAccessRule = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null), 
                FileSystemRights.FullControl, 
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, 
                PropagationFlags.None, 
                AccessControlType.Allow);
        }

        public override void Start()
        {
            Logger.Information("Starting.");
            
            if (!TargetExists(_targetPath))
            {
                if (_skipIfTargetNotFound)
                {
                    Logger.Information("Could not find target, skipping. [Path = " + _targetPath + "]");
                    // A missing target counts as success when skipping is allowed, so the
                    // installation goes on.
                    RaiseCompleted(new InstallationStepCompletedEventArgs(this));
                    return;
                }

                Logger.Error("Could not find target! [Path = " + _targetPath + "]");
                // The path is passed as error detail, presumably for the user-facing message.
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.PermissionsTargetNotFound, new []
                {
                    _targetPath
                }));
                return;
            }
            
            try
            {
                Logger.Information("Setting permissions on: " + _targetPath);
                // AddAccessRule logs and then rethrows, so one failure is logged there and again
                // below.
                AddAccessRule(_targetPath, _fullAccessRule);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to give every user full permissions to: " + _targetPath + "!", e);
                RaiseFailed(new InstallationStepFailedEventArgs(this, ErrorCode.PermissionsUnknown, new[]
                {
                    _targetPath
                }, e));
                return;
            }

            Logger.Information("Done.");
            RaiseCompleted(new InstallationStepCompletedEventArgs(this));
        }

        public override void Rollback()
        {
            Logger.Information("Rolling back.");

            try
            {
                Logger.Information("Reverting permissions for: " + _targetPath);
                // Nothing checks whether Start actually applied the rule. If the path is missing,
                // the error is caught and logged below, and rollback still finishes.
                RemoveAccessRule(_targetPath, _fullAccessRule);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to rollback, could not revert permissions for: " + _targetPath, e);
            }

            Logger.Information("Done.");
        }

        private void AddAccessRule(string path, FileSystemAccessRule rule)
        {
            try
            {
                var info = new DirectoryInfo(path);
                // This is a read-modify-write of the directory's access control list. The change
                // takes effect only when SetAccessControl writes the whole list back.
                var access = info.GetAccessControl();
                access.AddAccessRule(rule);
                info.SetAccessControl(access);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to add access rule! [Target = " + path + "]", e);
                throw;
            }
        }

        private void RemoveAccessRule(string path, FileSystemAccessRule rule)
        {
            try
            {
                var info = new DirectoryInfo(path);
                var access = info.GetAccessControl();
                // This only removes the rule from the in-memory copy. The next line persists the
                // change.
                access.RemoveAccessRule(rule);
                info.SetAccessControl(access);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to remove access rule! [Target = " + path + "]", e);
                throw;
            }
        }

        private bool TargetExists(string path)
        {
            // Returns true for either a file or a directory at the path.
            return File.Exists(path) || Directory.Exists(path);
        }
    }
}
