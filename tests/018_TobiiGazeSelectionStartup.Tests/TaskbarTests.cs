using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.Common.InputArgument;
using Tobii.GazeSelection.Common.Settings;
using Tobii.GazeSelection.Core;
using Tobii.GazeSelection.Startup.Model;
using Tobii.GazeSelection.StateMachine;
using Tobii.GazeSelection.Taskbar.Model;
using Xunit;

// The settings store and what the workflows show are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tobii.GazeSelection.Startup.Tests
{
    /// <summary>
    /// The program's jobs that run without WPF (Mono has none): launch arguments and their pipe,
    /// the taskbar model on the kernel, task selection by gaze, and the starvation switcher.
    /// </summary>
    public class TaskbarTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        public TaskbarTests()
        {
            var store = SettingsStore.Instance;
            store.StoreValue(GazeSelectionSettings.ActivationMethod, ActivationMethod.Dwell);
            store.StoreValue(GazeSelectionSettings.InteractionDwellTime, 300);
            store.StoreValue(GazeSelectionSettings.KeyboardSize, KeyboardSize.Large);
            WorkflowPresentation.Instance.CloseKeyboard();
        }

        [Fact]
        public void A_keyboard_shown_with_dock_top_opens_docked_at_the_top_and_blocks_the_engines_interaction()
        {
            var launch = LaunchDetails.Parse(new[] { "-showkeyboard", "closeonenterclick", "-dock", "top" });
            Assert.True(launch.ShowKeyboard);
            Assert.True(launch.CloseKeyboardOnEnterClick);
            Assert.Equal(KeyboardDockSide.Top, launch.KeyboardDockSide);

            using (var program = new Program())
            using (var model = new TaskbarModel(program.Kernel, program.Client, SettingsStore.Instance))
            {
                // What App.ShowKeyboard does with the launch's details.
                SettingsStore.Instance.StoreValue(GazeSelectionSettings.KeyboardDockside, launch.KeyboardDockSide);
                SettingsStore.Instance.StoreValue(GazeSelectionSettings.CloseKeyboardOnEnterClick, launch.CloseKeyboardOnEnterClick);
                model.SetCurrentTask(WorkflowNameDefinitions.GazeKeyboardWorkflowName);
                model.RunCurrentTask();

                var keyboard = WorkflowPresentation.Instance;
                Assert.True(keyboard.IsKeyboardOpen);
                Assert.True(keyboard.CloseKeyboardOnEnterClick);
                Assert.Equal(new Rect(0, 0, 1920, 1080 * 33 / 100.0), keyboard.KeyboardBounds);
                Assert.Equal(WorkflowNameDefinitions.GazeKeyboardWorkflowName, model.CurrentTask);
                Assert.True(program.Client.IsInteractionBlocked);

                model.SetCurrentTask(WorkflowNameDefinitions.CloseGazeKeyboardWorkflowName);
                model.RunCurrentTask();

                Assert.False(keyboard.IsKeyboardOpen);
                Assert.Equal(model.IdleWorkflowName, model.CurrentTask);
                Assert.False(program.Client.IsInteractionBlocked);
            }
        }

        [Fact]
        public void Gaze_resting_on_a_task_performs_it_after_the_dwell_time_and_not_before()
        {
            using (var program = new Program())
            using (var model = new TaskbarModel(program.Kernel, program.Client, SettingsStore.Instance) { IsEnabled = true })
            {
                var keyboardTask = new TaskModel(WorkflowNameDefinitions.GazeKeyboardWorkflowName) { Bounds = new Rect(1800, 100, 100, 100) };
                model.SetTaskModels(new[] { keyboardTask });
                new TaskGazeTracker(model, program.Kernel.CoordinateProvider, new[] { keyboardTask });
                var executed = new ManualResetEventSlim();
                program.Kernel.WorkflowExecuted += (sender, args) => executed.Set();
                model.StartTaskSelection();

                var watch = Stopwatch.StartNew();
                while (!executed.IsSet && watch.Elapsed < Wait)
                {
                    program.Client.Gaze(1850, 150);
                    Thread.Sleep(20);
                }

                Assert.True(executed.IsSet);
                Assert.True(watch.ElapsedMilliseconds >= 300);
                Assert.Equal(WorkflowNameDefinitions.GazeKeyboardWorkflowName, program.Kernel.CurrentWorkflowName);
                Assert.True(WorkflowPresentation.Instance.IsKeyboardOpen);
            }
        }

        [Fact]
        public void Starvation_returns_a_workflow_to_idle_unless_it_is_exempt_and_has_run()
        {
            using (var program = new Program())
            using (var model = new TaskbarModel(program.Kernel, program.Client, SettingsStore.Instance))
            {
                var starvation = new Trigger();
                var switcher = new CoordinateStarvationWorkflowSwitcher(model, program.Kernel.WorkflowChangeNotifier, starvation);
                switcher.ExemptWorkflowFromSwitcher("GazeKeyboardWorkflow");

                model.SetCurrentTask(WorkflowNameDefinitions.GazeKeyboardWorkflowName);
                starvation.Fire();
                Assert.Equal(model.IdleWorkflowName, model.CurrentTask);

                model.SetCurrentTask(WorkflowNameDefinitions.GazeKeyboardWorkflowName);
                model.RunCurrentTask();
                starvation.Fire();
                Assert.Equal(WorkflowNameDefinitions.GazeKeyboardWorkflowName, model.CurrentTask);

                model.SetCurrentTask(WorkflowNameDefinitions.ShortcutsWorkflowName);
                model.RunCurrentTask();
                starvation.Fire();
                Assert.Equal(model.IdleWorkflowName, model.CurrentTask);
            }
        }

        [Fact]
        public void Arguments_of_later_launches_reach_the_running_program_through_its_pipe()
        {
            var pipeName = "GazeSelectionTest_" + Guid.NewGuid().ToString("N");
            var received = new System.Collections.Concurrent.BlockingCollection<string[]>();
            using (var reader = new InputArgumentsReader(pipeName))
            {
                reader.NewInputArgumentReceived += (sender, args) => received.Add(args.Args.ToArray());
                reader.Start();

                Forward(pipeName, "-shutdown");
                Forward(pipeName, "-showkeyboard", "-dock", "TOP");

                string[] args;
                Assert.True(received.TryTake(out args, Wait));
                Assert.Equal(new[] { "-shutdown" }, args);
                Assert.True(received.TryTake(out args, Wait));
                Assert.Equal(KeyboardDockSide.Top, LaunchDetails.Parse(args).KeyboardDockSide);
            }
        }

        [Fact]
        public void Launch_options_take_their_values_only_where_they_apply()
        {
            var launch = LaunchDetails.Parse(new[] { "-HideKeyboard", "closeonenterclick", "-d", "left", "-lang", "sv-SE", "-hide" });

            Assert.False(launch.ShowKeyboard);
            Assert.True(launch.HideKeyboard);
            Assert.False(launch.CloseKeyboardOnEnterClick);
            Assert.Equal(KeyboardDockSide.NotSpecified, launch.KeyboardDockSide);
            Assert.Equal("sv-SE", launch.Language);
            Assert.True(launch.DoNotShowTaskbar);
            Assert.Null(LaunchDetails.Parse(new[] { "-shortcuts" }).Language);
        }

        /// <summary>
        /// What a later launch does (SingleInstanceApplicationContext.ForwardArgs): one line an argument.
        /// </summary>
        private static void Forward(string pipeName, params string[] args)
        {
            var deadline = DateTime.UtcNow + Wait;
            while (true)
            {
                try
                {
                    using (var clientPipe = new NamedPipeClientStream(pipeName))
                    {
                        clientPipe.Connect(2 * 1000);
                        using (var streamWriter = new StreamWriter(clientPipe))
                        {
                            foreach (var arg in args)
                            {
                                streamWriter.WriteLine(arg);
                            }
                        }
                    }

                    return;
                }
                catch (Exception e) when ((e is TimeoutException || e is IOException) && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private sealed class Trigger : ITrigger
        {
            public event EventHandler<TriggeredEventArgs> Triggered;

            public void Fire()
            {
                Triggered?.Invoke(this, new TriggeredEventArgs(null));
            }
        }
    }
}
