using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods
{
    /// <summary>
    /// Holds this process's requirement in a power request, which, unlike SetThreadExecutionState,
    /// is not tied to the calling thread; reads the system execution state for IsSet.
    /// </summary>
    public sealed class DisplayRequiredFlag : IDisplayRequiredFlag, IDisposable
    {
        private const int SystemExecutionState = 16;
        private const uint EsDisplayRequired = 0x00000002;
        private const int PowerRequestDisplayRequired = 0;
        private const uint PowerRequestContextVersion = 0;
        private const uint PowerRequestContextSimpleString = 0x1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ReasonContext
        {
            public uint Version;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SimpleReasonString;
        }

        [DllImport("powrprof.dll")]
        private static extern uint CallNtPowerInformation(int informationLevel, IntPtr inputBuffer, int inputBufferLength, out uint outputBuffer, int outputBufferLength);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr PowerCreateRequest(ref ReasonContext context);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerSetRequest(IntPtr powerRequest, int requestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool PowerClearRequest(IntPtr powerRequest, int requestType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private readonly object _lock = new object();
        private IntPtr _powerRequest = IntPtr.Zero;
        private bool _requested;

        public bool IsSet
        {
            get
            {
                // A nonzero NTSTATUS means the state could not be read; it then counts as not set.
                return CallNtPowerInformation(SystemExecutionState, IntPtr.Zero, 0, out var state, sizeof(uint)) == 0
                       && (state & EsDisplayRequired) != 0;
            }
        }

        public void Set()
        {
            lock (_lock)
            {
                if (_requested)
                {
                    return;
                }

                if (_powerRequest == IntPtr.Zero)
                {
                    var context = new ReasonContext
                    {
                        Version = PowerRequestContextVersion,
                        Flags = PowerRequestContextSimpleString,
                        SimpleReasonString = "Keeping the display on while the user is present"
                    };
                    _powerRequest = PowerCreateRequest(ref context);
                    if (_powerRequest == new IntPtr(-1))
                    {
                        _powerRequest = IntPtr.Zero;
                        throw new Win32Exception();
                    }
                }

                if (!PowerSetRequest(_powerRequest, PowerRequestDisplayRequired))
                {
                    throw new Win32Exception();
                }

                _requested = true;
            }
        }

        public void Unset()
        {
            lock (_lock)
            {
                if (!_requested)
                {
                    return;
                }

                PowerClearRequest(_powerRequest, PowerRequestDisplayRequired);
                _requested = false;
            }
        }

        /// <summary>
        /// Closing the request also drops a requirement that is still set.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_powerRequest != IntPtr.Zero)
                {
                    CloseHandle(_powerRequest);
                    _powerRequest = IntPtr.Zero;
                }

                _requested = false;
            }
        }
    }
}
