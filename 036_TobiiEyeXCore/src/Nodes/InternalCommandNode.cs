/*
 * Executes internal debug commands: each received interaction mode selects a state manager change,
 * a record-and-replay signal or a console line. Values with no matching case are ignored.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Core.Nodes.Diagnostics;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Server.Common;

namespace Tobii.EyeX.Core.Nodes
{
    internal class InternalCommandNode: LeafNode<TimestampedInternalInteractionMode>
    {
        private readonly IStateManager _stateManager;
        private readonly IRecordAndReplayController _recordAndReplayController;

        public InternalCommandNode(IStateManager stateManager, IRecordAndReplayController recordAndReplayController)
        {
            _stateManager = stateManager;
            _recordAndReplayController = recordAndReplayController;
            // Requests data from the start; nothing in this class ever clears it.
            WantsData = true;
        }

        /// <summary>
        /// Counted as processed for every received command, including ones that match no case.
        /// </summary>
        public override void OnDataReceived(TimestampedInternalInteractionMode data)
        {
            Instrumentation.Increment(CounterEnum.NodeWantsDataProcessed);
            switch (data.Data)
            {
                case InternalActionType.ToggleDebugMode:
                    {
                        // A missing key reads as false, so the first toggle turns the visualizer
                        // on.
                        var isEyeDataVisualizerEnabled = _stateManager.GetStateValueOrFallback("EyeDataVisualizer.IsEnabled", false);
                        _stateManager.SetStateValue("EyeDataVisualizer.IsEnabled", !isEyeDataVisualizerEnabled);
                    }
                    break;
                case InternalActionType.ToggleDebugModeClick:
                    _stateManager.SetStateValue<object>("signal.internal.mouseEmulator.toggleStickyGazePoint", null);
                    break;
                case InternalActionType.TestDebugKeyIntegration:
                    // The async setter's result is not waited on here.
                    _stateManager.SetStateValueAsync("signals.internal.debugKeyPressed", true);
                    break;
                case InternalActionType.StartRecording:
                    _recordAndReplayController.SignalStartRecording();
                    break;
                case InternalActionType.StopRecording:
                    _recordAndReplayController.SignalStopRecording();
                    break;
                case InternalActionType.StartReplay:
                    _recordAndReplayController.SignalStartReplay();
                    break;
                case InternalActionType.StopReplay:
                    _recordAndReplayController.SignalStopReplay();
                    break;
                case InternalActionType.StepForwardReplay:
                    _recordAndReplayController.SignalStepForwardReplay();
                    break;
                case InternalActionType.RewindReplay:
                    // Rewinds by a fixed step of 1000; RewindReplayBeginning instead passes
                    // positive infinity, which no finite rewind distance exceeds.
                    _recordAndReplayController.SignalRewindReplay(1000);
                    break;
                case InternalActionType.RewindReplayBeginning:
                    _recordAndReplayController.SignalRewindReplay(double.PositiveInfinity);
                    break;
                case InternalActionType.WriteToConsole:
                    // Prints a fixed separator line followed by the current local time in long
                    // time format.
                    Console.WriteLine("_____________________________________________________________________________ {0}", DateTime.Now.ToLongTimeString());
                    break;
            }
        }
    }
}
