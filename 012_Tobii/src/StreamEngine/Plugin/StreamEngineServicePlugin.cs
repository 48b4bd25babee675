/*
 * Hosts the native stream engine service inside the plugin framework and turns its client
 * callbacks into log messages and statistics records. DoRun packs four event callbacks, two
 * feature handlers and a log sink into the interop classes and passes them to RunService. OnStop
 * calls StopService and clears the tracking tables. The connect, disconnect, subscribe and
 * unsubscribe handlers share three dictionaries: pid to process name, process name to live pids,
 * and process name to per-stream pid lists. Statistics are sent only at edges: when the first
 * instance of an application connects or subscribes to a stream, and when the last one leaves. So
 * several instances of one program count once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Tobii.Service.Plugin.Interface;

namespace Tobii.StreamEngine.Plugin
{
    /// <summary>
    /// Exports the class under the plugin interface contract so MEF composition can discover and
    /// create it.
    /// </summary>
    [Export(typeof (ITobiiServicePlugin))]
    public class StreamEngineServicePlugin : TobiiServicePlugin
    {
        /// <summary>
        /// These three are fields rather than locals so the instances, and the delegates inside
        /// them, stay referenced by the plugin after DoRun passes them to native code.
        /// </summary>
        private StreamEngineServiceCore.ServiceCustomLog _customLog;
        private StreamEngineServiceCore.ManagedEventListeners _eventListeners;
        private StreamEngineServiceCore.ManagedFeatureHandlers _featureHandlers;
        /// <summary>
        /// Maps a process name to the ids of its currently connected instances; an entry exists
        /// only while its list is non-empty, because OnClientDisconnected removes it when the last
        /// pid goes.
        /// </summary>
        private readonly Dictionary<string, List<int>> _connectionsProcessDictionary;

        /// <summary>
        /// Dictionary of application name to a client process. A client process contains a dictionary of stream to 
        /// a list of Process IDs that have subscribed to that stream.
        /// </summary>
        private readonly Dictionary<String, ClientProcess> _streamProcessDictionary;

        /// <summary>
        /// Filled only by OnClientConnected after a successful name lookup. Every other handler
        /// looks the pid up here first and returns quietly when it is absent, so a client whose
        /// name could not be read is never tracked.
        /// </summary>
        private readonly Dictionary<int, String> _pidToNameDictionary; 

        public StreamEngineServicePlugin()
        {
            _connectionsProcessDictionary = new Dictionary<string, List<int>>();
            _streamProcessDictionary = new Dictionary<String, ClientProcess>();
            _pidToNameDictionary = new Dictionary<int, String>();
        }

        /// <summary>
        /// Resolves a pid to its process name. It returns false with an empty name instead of
        /// throwing when the process has exited, the id is unknown, or the lookup fails for any
        /// other reason.
        /// </summary>
        public bool TryGetProcessName(Int32 processId, out String processName)
        {
            try
            {
                processName = Process.GetProcessById(processId).ProcessName;
                return true;
            }
            catch (ArgumentException)
            {
                //Specified process id is not running
                processName = "";
                return false;
            }
            catch (InvalidOperationException)
            {
                //Specified process id is not running
                processName = "";
                return false;
            }
            catch (Exception)
            {
                processName = "";
                return false;
            }
        }
        #region Event Handlers

        /// <summary>
        /// Example: two instances of one program connect as pids 100 and 200. Pid 100 creates the
        /// name entry and sends ClientConnected; pid 200 is only appended, so one connected record
        /// is sent for both.
        /// </summary>
        private void OnClientConnected(int processId, IntPtr userData)
        {
            string processName;
            if (!TryGetProcessName(processId, out processName)) return;

            // Indexer assignment rather than Add, so a reused pid simply overwrites its old name.
            _pidToNameDictionary[processId] = processName;

            //Only send statistics first time a process connects
            if (!_connectionsProcessDictionary.ContainsKey(processName))
            {
                _connectionsProcessDictionary.Add(processName, new List<int>() {processId});
                SendLogInfoMessage("Client connected: " + processName);
                SendStatisticsRecord(StreamEngineStatisticsKeys.ClientConnected, processName);
            }
            else
            {
                _connectionsProcessDictionary[processName].Add(processId);
            }
            
        }

        /// <summary>
        /// Undoes OnClientConnected, then drops this pid from every stream list of its application,
        /// sending statistics only for the last pid to leave. Continuing the example, pid 100
        /// leaving leaves [200] and sends nothing; pid 200 leaving empties the list, sends
        /// ClientDisconnected and removes the name.
        /// </summary>
        private void OnClientDisconnected(int processId, IntPtr userData)
        {
            string processName;
            if (!_pidToNameDictionary.TryGetValue(processId, out processName)) return;

            // Removed first, so any later callback for this pid, including a late unsubscribe, is
            // ignored.
            _pidToNameDictionary.Remove(processId);

            bool clientFullyDisconnected = false;
            if (_connectionsProcessDictionary.ContainsKey(processName))
            {
                _connectionsProcessDictionary[processName].Remove(processId);
                if (_connectionsProcessDictionary[processName].Count == 0)
                {
                    clientFullyDisconnected = true; //Client sent all instances have disconnected
                    SendLogInfoMessage("Client disconnected: " + processName);
                    SendStatisticsRecord(StreamEngineStatisticsKeys.ClientDisconnected, processName);
                    _connectionsProcessDictionary.Remove(processName);
                }
            }
            else
            {
                SendLogInfoMessage("Warning Client disconnected process id not found: " + processId);
            }

            if (_streamProcessDictionary.ContainsKey(processName))
            {
                //clean-up any process subscriptions
                SendLogInfoMessage("Client unsubscribed to all streams due to disconnect: " + processName);
                // Only the List values change during the loop, never the dictionary itself, which
                // keeps the foreach valid; lists that become empty stay as keys.
                var processes = _streamProcessDictionary[processName].ProcessIdSubscriptions; 
                foreach (var processIdSubscription in processes)
                {
                    if (processIdSubscription.Value.Contains(processId))
                    {
                        var stream = processIdSubscription.Key;

                        processIdSubscription.Value.Remove(processId);
                        // This pid was the application's last subscriber to this stream, so the
                        // stream's unsubscribe record is sent, just as OnUnsubscribedStream would
                        // send it.
                        if (processIdSubscription.Value.Count == 0)
                        {
                            var key = StreamEngineStatisticsKeys.StreamToStatisticsKey(stream, false);
                            SendStatisticsRecord(key, processName);
                        } 
                        else if (clientFullyDisconnected)
                        {
                            // Reached when no instance of this name is connected any more, yet
                            // other pids still sit in the stream's list.
                            SendLogInfoMessage("Unknown client subscribing to stream, removing: " + processName);
                        }
                    }
                }

                // The whole entry goes only when no instance is connected; otherwise the remaining
                // instances keep their subscriptions.
                if (clientFullyDisconnected)
                {
                    //Last Process of App Name disconnected, safe to remove
                    _streamProcessDictionary.Remove(processName);
                }
            }
        }

        /// <summary>
        /// Sends a subscribe record when the first pid of an application joins a stream. This
        /// covers three cases: no entry for the application, no list for the stream, or a list left
        /// empty by earlier unsubscribes. Later pids are only appended, and a repeated subscribe by
        /// one pid appends it again.
        /// </summary>
        private void OnSubscribedStream(int processId, StreamEngineServiceCore.Stream stream, IntPtr userData)
        {
            string processName;
            if (!_pidToNameDictionary.TryGetValue(processId, out processName)) return;

            // Unknown has no statistics key (StreamToStatisticsKey returns an empty string for
            // it), so it is logged and not tracked.
            if (stream == StreamEngineServiceCore.Stream.Unknown)
            {
                SendLogInfoMessage("Client subscribed to unknown stream: " + processName);
                return;
            }

            if (!_streamProcessDictionary.ContainsKey(processName))
            {
                //Process has not subscribed to anything
                _streamProcessDictionary.Add(processName, new ClientProcess(stream, processId));
                SendLogInfoMessage("Client subscribed to stream: " + processName);

                var key = StreamEngineStatisticsKeys.StreamToStatisticsKey(stream, true);
                SendStatisticsRecord(key, processName);
            }
            else //Process in list
            {
                if (!_streamProcessDictionary[processName].ProcessIdSubscriptions.ContainsKey(stream))
                {
                    //Application subscribed to stream it was not before
                    _streamProcessDictionary[processName].ProcessIdSubscriptions.Add(stream, new List<int>() { processId });
                    SendLogInfoMessage("Client subscribed to stream: " + processName);
                    var key = StreamEngineStatisticsKeys.StreamToStatisticsKey(stream, true);
                    SendStatisticsRecord(key, processName);
                }
                else
                {
                    //Application has subscribed to the straem once, first process
                    if (_streamProcessDictionary[processName].ProcessIdSubscriptions[stream].Count == 0)
                    {
                        // An existing but empty list means every earlier subscriber left, so this
                        // pid counts as a fresh first subscription.
                        SendLogInfoMessage("Client subscribed to stream: " + processName);
                        var key = StreamEngineStatisticsKeys.StreamToStatisticsKey(stream, true);
                        SendStatisticsRecord(key, processName);
                    }
                    //Add the process id to the list of applications subscribed.
                    _streamProcessDictionary[processName].ProcessIdSubscriptions[stream].Add(processId);
                }
            }
        }

        /// <summary>
        /// Mirrors OnSubscribedStream: it removes one occurrence of this pid from the stream's list
        /// and sends the unsubscribe record only when that empties the list. The empty list is
        /// kept, so a later subscribe is recognised as a first one.
        /// </summary>
        private void OnUnsubscribedStream(int processId, StreamEngineServiceCore.Stream stream, IntPtr userData)
        {
            string processName;
            if (!_pidToNameDictionary.TryGetValue(processId, out processName)) return;

            if (stream == StreamEngineServiceCore.Stream.Unknown)
            {
                SendLogInfoMessage("Client subscribed to unknown stream: " + processId);
                return;
            }

            //Check if application process has subscribed to stream
            if (_streamProcessDictionary.ContainsKey(processName))
            {
                //Check if previous subscription is successfully stored
                ClientProcess process = _streamProcessDictionary[processName];
                if (process.ProcessIdSubscriptions.ContainsKey(stream))
                {
                    //Remove previous subscription and check if successful
                    if (process.ProcessIdSubscriptions[stream].Remove(processId))
                    {
                        //Check last process has unsubscribed
                        if (process.ProcessIdSubscriptions[stream].Count == 0)
                        {
                            SendLogInfoMessage("Client unsubscribed to stream: " + processName);
                            var key = StreamEngineStatisticsKeys.StreamToStatisticsKey(stream, false);
                            SendStatisticsRecord(key, processName);
                        }
                    }
                    else
                    {
                        SendLogInfoMessage("Warning Client unsubscribed to stream without first subscribing: " + processId);
                    }
                }
                else
                {
                    SendLogInfoMessage("Warning Client unsubscribed to stream without first subscribing: " + processId);
                }
            }
            else
            {
                SendLogInfoMessage("Warning Client unsubscribed to stream process id not found: " + processId);
            }
        }
#endregion event handlers
        public override string Name{
            get { return "Stream Engine"; }
        }

        /// <summary>
        /// Messages from other services are accepted and ignored.
        /// </summary>
        public override void ReceiveMessage(ITobiiServiceMessage serviceMessage)
        {
            // Called when receiving messages from another service
        }

        /// <summary>
        /// Builds the interop objects, wires instance methods as callbacks with zero user data, and
        /// starts the native service. Any result other than NoError becomes a plain Exception so
        /// the caller sees the failure.
        /// </summary>
        protected override void DoRun()
        {
            Console.WriteLine("Start socket server.... ");

            _eventListeners = new StreamEngineServiceCore.ManagedEventListeners
            {
                clientConnectedFunc = OnClientConnected,
                clientConnectedUserData = new IntPtr(0),
                clientDisconnectedFunc = OnClientDisconnected,
                clientDisconnectedUserData = new IntPtr(0),
                subscribedStreamFunc = OnSubscribedStream,
                subscribedStreamUserData = new IntPtr(0),
                unsubscribedStreamFunc = OnUnsubscribedStream,
                unsubscribedStreamUserData = new IntPtr(0)
            };

            _featureHandlers = new StreamEngineServiceCore.ManagedFeatureHandlers
            {
                featureHandlerGetDisplayInfo = new StreamEngineServiceCore.FeatureHandlerGetDisplayInfo
                {
                    getDisplayInfoFunc = GetDisplayInfo
                },
                featureHandlerSendStatistics = new StreamEngineServiceCore.FeatureHandlerSendStatistics
                {
                    sendStatisticsFunc = SendStatistics
                }
            };
            _featureHandlers.featureHandlerGetDisplayInfo.userData = new IntPtr(0);

            _customLog = new StreamEngineServiceCore.ServiceCustomLog
            {
                logFunc = OnLog,
                logContext = new IntPtr(0)
            };

            if (StreamEngineServiceCore.RunService(_eventListeners, _featureHandlers, _customLog) != StreamEngineServiceCore.ServiceError.NoError)
            {
                // throw new exception to inform caller about failure
                throw new Exception();
            }
        }

        //Struct for storing a map of stream & pids for a given processname
        private class ClientProcess {

            /// <summary>
            /// One application's map from stream to pid list. A list may be empty after all its
            /// pids unsubscribe; it is kept so that state can be told apart from a stream never
            /// subscribed.
            /// </summary>
            public readonly Dictionary<StreamEngineServiceCore.Stream, List<int>> ProcessIdSubscriptions; 

            /// <summary>
            /// Created on an application's first subscription, seeded with that stream and pid.
            /// </summary>
            public ClientProcess(StreamEngineServiceCore.Stream stream, int processId)
            {
                ProcessIdSubscriptions = new Dictionary<StreamEngineServiceCore.Stream, List<int>>();
                ProcessIdSubscriptions.Add(stream, new List<int> { processId });
            }

        }

        private StreamEngineServiceCore.FeatureHandlerGetDisplayInfoData _displayInfoData;

        /// <summary>
        /// Answers the service's display-info request for a tracker URL in two steps: first the
        /// monitor stored for that tracker, then its physical size in millimetres. If either step
        /// fails, the status goes to the debug log and the result keeps success false with zero
        /// sizes. The id and sizes are filled in only when both steps succeed.
        /// </summary>
        private void GetDisplayInfo(string deviceUrl, out StreamEngineServiceCore.FeatureHandlerGetDisplayInfoData result, IntPtr userData)
        {
            _displayInfoData = new StreamEngineServiceCore.FeatureHandlerGetDisplayInfoData();

            string deviceId;
            // The device id means something only when this returns Success, so it is not read
            // before the check.
            TetConfigStatus tetStatus = TetConfig.GetMonitorBy(deviceUrl, out deviceId);
            uint sizeX = 0, sizeY = 0;

            if (tetStatus != TetConfigStatus.Success)
            {
                SendLogDebugMessage(string.Format("TetConfig error: {0}", tetStatus));
                result = _displayInfoData;
                return;
            }

            tetStatus = TetConfig.tet_config_get_monitor_physical_size(deviceId, out sizeX, out sizeY);

            if (tetStatus == TetConfigStatus.Success)
            {
                _displayInfoData.success = true;
                _displayInfoData.deviceId = deviceId;
                // Sizes come back unsigned and are cast to the int fields of the interop class.
                _displayInfoData.physical_size_mm_x = (int)sizeX;
                _displayInfoData.physical_size_mm_y = (int)sizeY;
            }
            else
            {
                SendLogDebugMessage(string.Format("TetConfig error: {0}", tetStatus));
            }

            result = _displayInfoData;
        }

        /// <summary>
        /// Handles statistics that a client sends through the service and forwards them as one
        /// ExternalStatistics record tagged with the client's process name; it always reports
        /// success back.
        /// </summary>
        private void SendStatistics(int processId, string key, string value, out StreamEngineServiceCore.FeatureHandlerSendStatisticsData result, IntPtr userData)
        {
            // A null key or value becomes empty so the conversion below cannot throw.
            key = key ?? string.Empty;
            value = value ?? string.Empty;
            // Each char is cut to its low byte and the bytes are decoded as UTF-8, which rebuilds
            // text whose chars each carry one byte of a UTF-8 sequence. For example, chars 0xC3
            // and 0xA9 become "é". Invalid sequences turn into replacement characters.
            var sKey = Encoding.UTF8.GetString(key.Select(ch => (byte) ch).ToArray());
            var sValue = Encoding.UTF8.GetString(value.Select(ch => (byte) ch).ToArray());
            // Grab process name.  No need to verify pid here since pid is valid in order to get this far
            String processName;
            // The pid is absent if its name lookup failed at connect time; a fixed label is used
            // instead.
            if (!_pidToNameDictionary.TryGetValue(processId, out processName))
                processName = "Unknown process";
            SendStatisticsRecord(StreamEngineStatisticsKeys.ExternalStatistics, processName, sKey, sValue);
            result = new StreamEngineServiceCore.FeatureHandlerSendStatisticsData
            {
                success = true
            };
        }

        /// <summary>
        /// Stops the native service, then clears the connection and subscription tables so a later
        /// run starts with no carried-over counts.
        /// </summary>
        protected override void OnStop()
        {
            StreamEngineServiceCore.StopService();
            _connectionsProcessDictionary.Clear();
            _streamProcessDictionary.Clear();
        }

        /// <summary>
        /// Routes native log lines to the plugin log. Any message containing "[FATAL]" goes to the
        /// error log whatever its level. Otherwise Error and Warn both become warnings, Info and
        /// Debug map directly, and any other level value throws ArgumentOutOfRangeException. For
        /// example, Info with "[FATAL] x" goes to error, while Error with "x" goes to warning.
        /// </summary>
        private void OnLog(IntPtr context, StreamEngineServiceCore.ServiceLogLevel logLevel, String message)
        {
            // Our server already does a good job at conveying message severity, but has no notion of fatality.
            // To convey severity, it simply prefixes severity to the end of messages it sends to the log.
            if (message.Contains("[FATAL]"))
            {
                SendLogErrorMessage(message);
                return;
            }

            switch(logLevel)
            {
                case StreamEngineServiceCore.ServiceLogLevel.Error:
                case StreamEngineServiceCore.ServiceLogLevel.Warn:
                    SendLogWarningMessage(message);
                    break;
                case StreamEngineServiceCore.ServiceLogLevel.Info:
                    SendLogInfoMessage(message);
                    break;
                case StreamEngineServiceCore.ServiceLogLevel.Debug:
                    SendLogDebugMessage(message);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("logLevel", logLevel, null);
            }
        }

    }
}
