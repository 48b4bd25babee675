/*
 * Makes App run once per logon session, using a named global mutex to test for a running instance.
 * A later launch sends its arguments line by line over a named pipe and exits. The first launch
 * applies startup-only commands, parses LaunchDetails, starts an InputArgumentsReader on the pipe
 * and runs App. Arguments that arrive from later launches are handled on App's user-interface
 * scheduler, where shutdown, sleep, crash and priority commands come before the keyboard and
 * shortcut options.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.GazeSelection.Common.InputArgument;

namespace Tobii.GazeSelection.Startup
{
    public class SingleInstanceApplicationContext : IDisposable
    {
        private const string ForceCrashArg = "-CRASHBURN";

        private static readonly string[] ShutdownArgs = new[] { "-s", "-shutdown" };
        private static readonly string[] SleepArgs = new[] { "-h", "-hide" };
        private static readonly string[] AboveNormalPriorityArgs = new[] { "-an", "-abovenormal" };

        private static Mutex _mutex;
        private App _application;
        private IInputArgumentsReader _inputArgumentReader;

        public void Run(App app, string[] args, string uniqueId)
        {
            // The mutex name comes from uniqueId, while the reader below listens on
            // UniqueId.GazeSelectionSession; EntryPoint passes that same value, so forwarded
            // arguments reach the listener.
            if (IsAlreadyRunning(uniqueId))
            {
                ForwardArgs(args, uniqueId);
            }
            else
            {
                _application = app;

                // A first launch with -s or -shutdown has nothing to stop, so it returns without
                // running App.
                if (ArgumentsContainShutdownCommand(args)) return;

                if (ArgumentsContainAboveNormalPriorityCommand(args))
                {
                    BoostPriority();
                }

                var launchDetails = LaunchDetails.Parse(args);
                // For example, a first launch with only -hidekeyboard has nothing to hide and
                // exits; adding -showkeyboard or -shortcuts lets it run.
                if (launchDetails.HideKeyboard
                    && !launchDetails.ShowKeyboard
                    && !launchDetails.ShowShortcuts)
                {
                    return;
                }
                _application.LaunchDetails = launchDetails;

                _inputArgumentReader = new InputArgumentsReader(UniqueId.GazeSelectionSession);
                _inputArgumentReader.NewInputArgumentReceived += OnNewInputArgumentReceivedFromOtherInstance;
                _inputArgumentReader.Start();

                _application.InputArgumentsReaderToBeDisposed = _inputArgumentReader;

                _application.Run();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposeManaged)
        {
            if(disposeManaged)
            {
                if (_application != null)
                {
                    _application.Dispose();
                }

                if (_inputArgumentReader != null)
                {
                    _inputArgumentReader.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies to the whole process and is not lowered again here.
        /// </summary>
        private static void BoostPriority()
        {
            var currentProcess = Process.GetCurrentProcess();
            currentProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
        }

        private static bool ArgumentsContainShutdownCommand(IEnumerable<string> arguments)
        {
            return ShutdownArgs.Any(arg
                                    => arguments.Contains(arg, StringComparer.OrdinalIgnoreCase));
        }

        private static bool ArgumentsContainSleepCommand(IEnumerable<string> arguments)
        {
            return SleepArgs.Any(arg
                                 => arguments.Contains(arg, StringComparer.OrdinalIgnoreCase));
        }

        private static bool ArgumentsContainsForcedCrashCommand(IEnumerable<string> arguments)
        {
            // Unlike the other options, -CRASHBURN is matched case-sensitively.
            return arguments.Contains(ForceCrashArg, StringComparer.Ordinal);
        }

        private static bool ArgumentsContainAboveNormalPriorityCommand(IEnumerable<string> arguments)
        {
            return AboveNormalPriorityArgs.Any(arg
                                    => arguments.Contains(arg, StringComparer.OrdinalIgnoreCase));
        }

        private static void ForwardArgs(string[] args, string pipeName)
        {
            try
            {
                using (var clientPipe = new NamedPipeClientStream(pipeName))
                {
                    // Waits up to 2000 ms for the first instance to accept; a timeout is
                    // swallowed, so the later launch exits without delivering anything.
                    clientPipe.Connect(2*1000);
                    using (var streamWriter = new StreamWriter(clientPipe))
                    {
                        // Each argument goes on its own line; disposing the writer flushes them
                        // before the pipe closes.
                        foreach (var arg in args)
                        {
                            streamWriter.WriteLine(arg);
                        }
                    }
                }
            }
            catch (TimeoutException)
            {
            }
        }

        private static bool IsAlreadyRunning(string identifyingToken)
        {
            bool firstInstance;
            // Created with initial ownership. The first instance releases ownership at once but
            // keeps the Mutex in a static field, so the name stays taken while the process lives
            // and later launches see firstInstance false.
            _mutex = new Mutex(true, "Global\\" + identifyingToken, out firstInstance);
            if (firstInstance)
            {
                _mutex.ReleaseMutex();
            }
            return !firstInstance;
        }

        private void OnNewInputArgumentReceivedFromOtherInstance(object sender, InputArgumentsReceivedEventArgs inputArgumentReceivedEventArgs)
        {
            var args = inputArgumentReceivedEventArgs.Args.ToArray();
            ParseArguments(args);
        }

        /// <summary>
        /// Runs the work as a Task on App's UserInterfaceScheduler rather than inside the reader's
        /// event handler. Order matters here. Shutdown disposes the reader and clears _application.
        /// Sleep (-h or -hide) and -CRASHBURN each return before parsing. Only after these checks
        /// are priority and LaunchDetails applied.
        /// </summary>
        private void ParseArguments(string[] args)
        {
            var task = new Task(() =>
            {
                if (_application != null)
                {
                    if (ArgumentsContainShutdownCommand(args))
                    {
                        _inputArgumentReader.Dispose();
                        _application.Shutdown();
                        _application = null;
                        return;
                    }
                    if (ArgumentsContainSleepCommand(args))
                    {
                        _application.Sleep();
                        return;
                    }
                    if (ArgumentsContainsForcedCrashCommand(args))
                    {
                        _application.ForceCrash();
                        return;
                    }
                    if (ArgumentsContainAboveNormalPriorityCommand(args))
                    {
                        BoostPriority();
                    }

                    var launchDetails = LaunchDetails.Parse(args);

                    _application.LaunchDetails = launchDetails;

                    // Showing takes precedence: when -showkeyboard is present, -hidekeyboard and
                    // -shortcuts are ignored.
                    if (launchDetails.ShowKeyboard)
                    {
                        _application.ShowKeyboard(launchDetails.KeyboardDockSide, launchDetails.CloseKeyboardOnEnterClick);
                    }
                    else
                    {
                        if (launchDetails.HideKeyboard)
                        {
                            _application.HideKeyboard();
                        }
                        if (launchDetails.ShowShortcuts)
                        {
                            _application.ShowShortcuts();
                        }
                    }
                    // Arguments with none of the three keyboard or shortcut options, such as a
                    // bare relaunch, wake the app.
                    if (!launchDetails.ShowKeyboard && !launchDetails.HideKeyboard && !launchDetails.ShowShortcuts)
                    {
                        _application.Wakeup();
                    }
                }
            });
            task.Start(_application.UserInterfaceScheduler);
        }
    }
}
