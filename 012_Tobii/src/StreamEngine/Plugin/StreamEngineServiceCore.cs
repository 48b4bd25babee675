using System;
using System.Runtime.InteropServices;

namespace Tobii.StreamEngine.Plugin
{
    public static class StreamEngineServiceCore
    {
        /// <summary>
        /// This native DLL must sit where the loader can find it when the plug-in starts.
        /// </summary>
        private const String StreamEngineServiceCoreDll = "ses_windows.dll";

        /// <summary>
        /// The order defines the numeric values shared with native code, so a new member must be
        /// appended, not inserted.
        /// </summary>
        public enum Stream
        {
            Unknown = 0,
            GazePoint,
            GazeOrigin,
            GazeOriginNormalized,
            GazeData,
            GazeFoveated,
            GazeRaw,
            Presence,
            Image,
            CleanIr,
            Wearable,
            DiagnosticsImage,
            DigitalSyncport,
            HeadPose
        };

        public enum ServiceError
        {
            NoError = 0,
            InvalidParameter = 1,
            Unknown = 2
        };

        /// <summary>
        /// Values 0 to 3 in this order match the native levels, and OnLog relies on this mapping.
        /// </summary>
        public enum ServiceLogLevel
        {
	        Error,
            Warn,
            Info,
            Debug
        };

        /// <summary>
        /// Marshalled as a class, so it is passed by pointer. The delegate fields become native
        /// function pointers that are valid only while the delegates are alive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ServiceCustomLog
        {
            public ServiceLogFunc logFunc;
            public IntPtr logContext;
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ClientConnectedFunc(int processId, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ClientDisconnectedFunc(int processId, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SubscribedStreamFunc(int processId, Stream stream, IntPtr userData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UnsubscribedStreamFunc(int processId, Stream stream, IntPtr userData);

        /// <summary>
        /// The field order must match the native listener struct exactly; each callback is followed
        /// by its user-data pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class ManagedEventListeners
        {
            public ClientConnectedFunc clientConnectedFunc;	
            public IntPtr clientConnectedUserData;
            public ClientDisconnectedFunc clientDisconnectedFunc;	
            public IntPtr clientDisconnectedUserData;

            public SubscribedStreamFunc subscribedStreamFunc;	
            public IntPtr subscribedStreamUserData;
            public UnsubscribedStreamFunc unsubscribedStreamFunc;	
            public IntPtr unsubscribedStreamUserData;
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetDisplayInfoFunc(string deviceUrl, out FeatureHandlerGetDisplayInfoData result, IntPtr userData);

        [StructLayout(LayoutKind.Sequential)]
        public class FeatureHandlerGetDisplayInfoData
        {
            public bool success;
            public string deviceId;
            public int physical_size_mm_x;
            public int physical_size_mm_y;
        };

        // Interface for getting display info from the server.
        [StructLayout(LayoutKind.Sequential)]
        public class FeatureHandlerGetDisplayInfo
        {
            //
            // Use getDisplayInfoFunc to set the function to call when the service requests display information.
            // The implementation is responsible for updating the FeatureHandlerGetDisplayInfoData struct.
            //
            // Pass userData unchanged to be used for custom data when it is called.
            public GetDisplayInfoFunc getDisplayInfoFunc;	
            /// <summary>
            /// Native code passes userData back unchanged on each call. It is set only for display
            /// info; statistics use the default zero.
            /// </summary>
            public IntPtr userData;
        };

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendStatistics(int processId, string key, string value, out FeatureHandlerSendStatisticsData result, IntPtr userData);

        [StructLayout(LayoutKind.Sequential)]
        public class FeatureHandlerSendStatisticsData
        {
            public bool success;
        };

        // Interface for sendings statistics values from the ConsoleHost to the plugin.
        [StructLayout(LayoutKind.Sequential)]
        public class FeatureHandlerSendStatistics
        {
            //
            // Use sendStatisticsFunc to set the function (in the plugin) to call when the SDK requests sending statistics.
            // The implementation is responsible for updating the FeatureHandlerSendStatisticsData struct.
            //
            // Pass userData unchanged to be used for custom data when it is called.
            public SendStatistics sendStatisticsFunc;	
            public IntPtr userData;
        };

        // In which functions the plugin (or the ConsoleHost) can register implementations. None of the
        // functions are mandatory, i.e. not setting one will use a default implementation instead.
        [StructLayout(LayoutKind.Sequential)]
        public class ManagedFeatureHandlers
        {
            public FeatureHandlerGetDisplayInfo featureHandlerGetDisplayInfo;
            public FeatureHandlerSendStatistics featureHandlerSendStatistics;
        };

        // Runs the Stream Engine Service.
        [DllImport(StreamEngineServiceCoreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern ServiceError RunService(ManagedEventListeners managedListeners, ManagedFeatureHandlers managedHandlers, ServiceCustomLog customLog);

        // Stops the Stream Engine Service gracefully.
        [DllImport(StreamEngineServiceCoreDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopService();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ServiceLogFunc(IntPtr logContext, ServiceLogLevel logLevel, [MarshalAs(UnmanagedType.LPStr)] String text);
    }
}
