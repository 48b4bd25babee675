/*
 * Tracks whether the interaction process is running and stops or wakes it through named global
 * events, raising RunningStateChanged when it acts. StartEyeXWindows and StopEyeXWindows both hold
 * _eyeXInteractionProcessLock and call FindEyeXInteractionProcess, which takes the same lock
 * again. Monitor locks are reentrant, so this nesting does not deadlock. The Process kept in
 * _eyeXInteractionProcess lets repeated checks skip the by-name search while that process is
 * alive. The enabled flag is a separate registry string that start and stop never read.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common
{
    [Export]
    public class EyeXInteractionManager : IEyexInteractionManager
    {
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check even when nobody
        /// subscribes.
        /// </summary>
        public event EventHandler RunningStateChanged = (a, b) => { };

        public bool EyeXInteractionEnabled
        {
            get
            {
                var resut = Registry.GetValue(RegistryKeys.CommonSettingsRoot,
                                            "InteractionEnabled",
                                            null) as string;
                // A missing key or value, or a non-string value, counts as enabled. Otherwise case
                // is ignored, so the "True" written by bool.ToString() reads back as true and
                // "False" as false.
                return resut == null || resut.ToLower() == "true";
            }
            set
            {
                Registry.SetValue(RegistryKeys.CommonSettingsRoot, "InteractionEnabled", value.ToString());
            }

        }

        private readonly object _eyeXInteractionProcessLock = new Object();
        
        /// <summary>
        /// The last process found. It may have exited since, so FindEyeXInteractionProcess checks
        /// it before returning it.
        /// </summary>
        private Process _eyeXInteractionProcess;
        
        public bool IsEyeXInteractionRunning {  
            get
            {
                // The lookup result is not stored here, so with an empty cache every call repeats
                // the search by name.
                return FindEyeXInteractionProcess() != null;
            }
        }

        public void StartEyeXWindows()
        {
            lock (_eyeXInteractionProcessLock)
            {
                try {
                    // If the process is already running, it is cached and the method returns
                    // without raising the event.
                    _eyeXInteractionProcess = FindEyeXInteractionProcess();
                    if (_eyeXInteractionProcess != null)
                    {
                        return;
                    }

                    // try wake up eye x Windows
                    try
                    {
                        // This only signals an existing wake event, and its false result is
                        // ignored.
                        EyeXInteractionConstants.TryWakeEyeXInteraction();
                        // Waits one second, still holding the lock, before searching again. The
                        // event and the log entry follow whether or not the process was found.
                        Thread.Sleep(1000);

                        _eyeXInteractionProcess = FindEyeXInteractionProcess();

                        RunningStateChanged(this, new EventArgs());

                        this.LogInfo("Started EyeX Interaction");
                    }
                    catch (Exception ex)
                    {
                        this.LogError("Failed to start EyeX Interaction process", ex);
                    }
                }
                catch (Exception ex)
                {
                    this.LogError("Error starting EyeX Interaction", ex);
                }
            }
        }


        public void StopEyeXWindows()
        {
            lock (_eyeXInteractionProcessLock)
            {
                try
                {
                    var process = FindEyeXInteractionProcess();
                    if (process != null)
                    {
                        // Creates the named event or opens the one that already exists, then
                        // signals it.
                        var stopEvent = new EventWaitHandle(false, EventResetMode.AutoReset, 
                            EyeXInteractionConstants.TerminateEyeXInteraction);
                        stopEvent.Set();

                        // Allows up to 10,000 ms for the process to exit after the signal before
                        // killing it.
                        process.WaitForExit(10000);
                        if (!process.HasExited)
                        {
                            process.Kill();
                        }

                        process.Close();
                        // Clearing the cache after Close keeps FindEyeXInteractionProcess from
                        // using the closed object.
                        _eyeXInteractionProcess = null;
                        
                        stopEvent.Reset();
                        stopEvent.Dispose();

                        RunningStateChanged(this, new EventArgs());

                        this.LogInfo("Stopped EyeX Interaction");
                    }

                }
                catch (Exception ex)
                {
                    this.LogError("Error stopping EyeX Interaction", ex);
                }
            }
        }

        /// <summary>
        ///     Cache the eyeXInteractionProcess, so we can quickly check if it's been started/killed
        ///     since the last lookup.
        ///     The expensive part is finding the process: be very careful not to call Process.GetProcessById
        ///     every time we check if the process is running.
        /// </summary>
        /// <returns>Handle to the eyeXInteractionProcess</returns>
        private Process FindEyeXInteractionProcess()
        {
            lock (_eyeXInteractionProcessLock)
            {
                // The cached process is returned only while it has not exited. An exited one is
                // closed and dropped, and the search below runs.
                if (_eyeXInteractionProcess != null)
                {
                    try
                    {
                        _eyeXInteractionProcess.Refresh();

                        if (!_eyeXInteractionProcess.HasExited)
                        {
                            return _eyeXInteractionProcess;
                        }
                        else
                        {
                            _eyeXInteractionProcess.Close();
                            _eyeXInteractionProcess = null;
                        }
                    }
                    catch (Win32Exception ex)
                    {
                        // Access errors are only logged. The cache is left as it is, and the
                        // by-name search below runs instead.
                        this.LogInfo("Exception when accessing EyeX Interaction process: " + ex);
                    }
                    
                }

                var runningProcesses = Process.GetProcessesByName(EyeXInteractionConstants.ProcessName);
                // With several matches, the first one returned is used. With none, the result is
                // null.
                return runningProcesses.FirstOrDefault();
            }
        }
    }
}
