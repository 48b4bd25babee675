using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// This class is a wrapper for the EyeX Client library. It is used to initialize the runtime, set custom logging model for the library and check the EyeXHost service availability.
    /// <para> Environment object manages the reference count of the native library. Disposing or finalizing all Environment objects will necessarily uninitialize the runtime. To keep the library native, it is advised to keep a reference to Environment throught the lifetime of the client application and dispose of it at the application termination.</para>
    /// </summary>
    public partial class Environment : DisposableBase
    {
        /// <summary>
        /// Initializes EyeX runtime with default logging and threading settings.
        /// Default settings are: <para/>
        /// BasicLoggingModel with target LogTarget.None <para/>
        /// ThreadingModel.Default <para/>
        /// SchedulingMode.Direct <para/>
        /// </summary>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        public static Environment Initialize()
        {
            // Passing null for every model makes each wrapper report no override flag, so the
            // runtime keeps its own defaults for logging, threading and scheduling.
            return Initialize(null, null, null);
        }

        /// <summary>
        /// Initializes EyeX Runtime with default threading and scheduling mode settings.
        /// Default settings are: <para/>
        /// ThreadingModel.Default <para/>
        /// SchedulingMode.Direct <para/>
        /// </summary>
        /// <param name="logWriter">EyeX Client log writer <see cref="LogWriterHandler"/>  </param>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        public static Environment Initialize(LogWriterHandler logWriter)
        {
            // A null writer is not checked here; the logging wrapper still sets the logging
            // override flag because the model object itself is non-null.
            var loggingModel = new CustomLoggingModel(logWriter);
            return Initialize(loggingModel, null, null);
        }

        /// <summary>
        /// Initializes EyeX Runtime with default threading and scheduling mode settings.
        /// Default settings are: <para/>
        /// BasicLoggingModel without any callbacks. It's production mode for clients to speedup <para/>
        /// ThreadingModel.Default <para/>
        /// SchedulingMode.Direct <para/>
        /// </summary>
        /// <param name="logTargets"><see cref="LogTarget"/></param>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        public static Environment Initialize(LogTarget logTargets)
        {
            var loggingModel = new BasicLoggingModel(logTargets);
            return Initialize(loggingModel, null, null);
        }

        /// <summary>
        /// The threading model stays null, so only the logging and scheduling override flags are
        /// raised.
        /// </summary>
        public static Environment Initialize(LogTarget logTargets, SchedulingMode schedulingMode)
        {
            var loggingModel = new BasicLoggingModel(logTargets);
            var schedulingModel = new BasicSchedulingModel(schedulingMode);
            return Initialize(loggingModel, null, schedulingModel);
        }

        /// <summary>
        /// Initializes EyeX Runtime with default threading and scheduling mode settings.
        /// Default settings are: <para/>
        /// BasicLoggingModel with target LogTarget.None <para/>
        /// ThreadingModel.Default <para/>
        /// SchedulingMode.Direct <para/>
        /// </summary>
        /// <param name="schedulingMode">EyeX event scheduling mode <see cref="SchedulingMode"/></param>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        public static Environment Initialize(SchedulingMode schedulingMode)
        {
            var schedulingModel = new BasicSchedulingModel(schedulingMode);
            return Initialize(null, null, schedulingModel);
        }

        /// <summary>
        /// Initializes EyeX Runtime with default scheduling mode settings.
        /// Default settings are: <para/>
        /// SchedulingMode.Direct <para/>
        /// </summary>
        /// <param name="logTargets"><see cref="LogTarget"/></param>
        /// <param name="threadingModel"><see cref="IThreadingModel"/></param>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        /// <remarks>
        /// Default scheduling mode for custom threading model initialization can be defined only by using the another overloaded Instance methods.
        /// </remarks>
        public static Environment Initialize(LogTarget logTargets, IThreadingModel threadingModel)
        {
            var loggingModel = new BasicLoggingModel(logTargets);
            return Initialize(loggingModel, threadingModel, null);
        }

        /// <summary>
        /// Initializes EyeX Runtime with custom threading and scheduling mode settings.
        /// </summary>
        /// <param name="loggingModel"><see cref="LoggingModel"/></param>
        /// <param name="threadingModel"><see cref="IThreadingModel"/></param>
        /// <param name="schedulingModel"><see cref="ISchedulingModel"/></param>
        /// <returns>EyeX Runtime <see cref="Environment"/></returns>
        public static Environment Initialize(ILoggingModel loggingModel,
            IThreadingModel threadingModel,
            ISchedulingModel schedulingModel)
        {
            // Each call builds a new Environment and so a new native initialize call; a repeated
            // call is tolerated because the constructor accepts EyeXAlreadyInitialized as success.
            return new Environment(loggingModel, threadingModel, schedulingModel);
        }

        /// <summary>
        /// Check EyeXHost service availability.
        /// </summary>
        /// <returns><see cref="EyeXAvailability"/></returns>
        public static EyeXAvailability GetEyeXAvailability()
        {
            EyeXAvailability eyeXAvailability;
            // Validate throws on any failing result code, so this method either returns a real
            // availability value or throws.
            InteropHelper.Validate(Interop.EyeX.GetEyeXAvailability(out eyeXAvailability));
            return eyeXAvailability;
        }

        /// <summary>
        /// Overridden Dispose pattern method to uninitialize Eyex library if `Dispose()` method is called by the holder of environment object
        /// </summary>
        protected override void DisposeNativeResources()
        {
            // Each Environment instance uninitializes once when disposed, which pairs with the
            // single initialize call in its constructor.
            Interop.EyeX.UninitializeEyeX();
        }

        /// <summary>
        /// Common base for the three model wrappers; Flags tells the native initializer which
        /// components the client overrides, and is zero when the client gave no model.
        /// </summary>
        private class ModelWrapperBase
        {
            public readonly EyeXComponentOverrideFlags Flags;

            protected ModelWrapperBase(EyeXComponentOverrideFlags flags)
            {
                Flags = flags;
            }
        }

        private class ThreadingModelWrapper : ModelWrapperBase
        {
            public ThreadingModel Model;

            /// <summary>
            /// The delegates below close over threadingModel even when it is null; they stay
            /// harmless only because the Threading flag is then unset and the runtime uses its own
            /// threading.
            /// </summary>
            public ThreadingModelWrapper(IThreadingModel threadingModel)
                : base(threadingModel != null ? EyeXComponentOverrideFlags.TheadingModel : 0)
            {
                // The delegates are kept in a field of this wrapper, and the wrapper is held by
                // the Environment, so they stay reachable for the lifetime of that Environment.
                Model = new ThreadingModel
                {
                    CreateThread = (worker, threadWorkerParam, userParam) =>
                        threadingModel.CreateThread(() => worker(threadWorkerParam)),
                    GetCurrentThreadId = (userParam) => threadingModel.GetCurrentThreadId(),
                    JoinThread = (threadId, userParam) => new EyeXBoolean(threadingModel.JoinThread(threadId)).integerValue,
                    DeleteThread = (threadId, userParam) => new EyeXBoolean(threadingModel.DeleteThread(threadId)).integerValue,
                    DeleteModel = (userParam) => { }
                };
            }
        }

        private class LoggingModelWrapper : ModelWrapperBase
        {
            public LoggingModel Model;

            public LoggingModelWrapper(ILoggingModel loggingModel)
                : base(loggingModel != null ? EyeXComponentOverrideFlags.LoggingModel : 0)
            {
                // With no logging model the targets fall back to NoLog; the Log delegate would
                // dereference null, so it is only safe while no target asks for a callback.
                Model = new LoggingModel
                {
                    Targets = loggingModel != null ? loggingModel.Targets : LogTarget.None,
                    Log = (level, scope, message, userParam) =>
                    {
                        // Exceptions must not escape a callback invoked from native code, so any
                        // failure in the client's writer is swallowed.
                        try
                        {
                            loggingModel.Write(level, scope, message);
                        }
                        catch
                        {
                            // Do nothing.
                        }
                    }
                };
            }
        }

        private class SchedulingModelWrapper : ModelWrapperBase
        {
            public SchedulingModel Model;

            public SchedulingModelWrapper(ISchedulingModel schedulingModel)
                : base(schedulingModel != null ? EyeXComponentOverrideFlags.SchedulingModel : EyeXComponentOverrideFlags.None)
            {
                // Without a client model the mode defaults to Callback, matching the documented
                // default for the overloads.
                Model = new SchedulingModel
                {
                    Mode = schedulingModel != null ? schedulingModel.Mode : SchedulingMode.Direct,
                };
            }
        }

        /// <summary>
        /// These wrappers are fields so the delegates and structs passed by ref to the native
        /// runtime outlive the constructor call.
        /// </summary>
        private readonly ThreadingModelWrapper _threadingModelWrapper;
        private readonly LoggingModelWrapper _loggingModelWrapper;
        private readonly SchedulingModelWrapper _schedulingModelWrapper;

        /// <summary>
        /// Initializes EyeX Runtime. Creates the EyeX Host service and connects the runtime to Tobii EyeX engine. Requires that EyeX Host service is installed in the computer.
        /// </summary>
        protected Environment(ILoggingModel loggingModel,
            IThreadingModel threadingModel,
            ISchedulingModel schedulingModel)
        {
            // Under Mono the native library has to be switched to Mono-compatible callbacks before
            // any callback delegate is handed to it in the initialize call below.
            if (IsRunningOnMono)
            {
                InteropHelper.Validate(Interop.EyeX.EnableMonoCallbacks("mono"));
            }

            _loggingModelWrapper = new LoggingModelWrapper(loggingModel);
            _threadingModelWrapper = new ThreadingModelWrapper(threadingModel);
            _schedulingModelWrapper = new SchedulingModelWrapper(schedulingModel);

            // The override flags are OR-ed so only components with a client model are replaced;
            // EyeXAlreadyInitialized is accepted so a second Environment can share an already
            // running runtime.
            InteropHelper.Validate(
                Interop.EyeX.InitializeEyeX(_threadingModelWrapper.Flags | _loggingModelWrapper.Flags | _schedulingModelWrapper.Flags,
                    ref _loggingModelWrapper.Model,
                    ref _threadingModelWrapper.Model,
                    ref _schedulingModelWrapper.Model,
                    IntPtr.Zero),
                ResultCode.EyeXAlreadyInitialized);
        }

        private static bool IsRunningOnMono
        {
            // The Mono runtime defines the type Mono.Runtime; on the .NET Framework the lookup
            // returns null.
            get { return (Type.GetType("Mono.Runtime") != null); }
        }
    }
}
