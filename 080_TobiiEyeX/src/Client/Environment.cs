using System;
using System.Runtime.CompilerServices;
using Tobii.EyeX.Client.Interop;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents the EyeX Integration Engine.
    /// </summary>
    public class Environment : DisposableBase
    {
        /// <summary>
        /// Base for the three wrappers. Flags tells the engine which components the client
        /// overrides.
        /// </summary>
        private class ModelWrapperBase
        {
            public readonly EyeXComponentOverrideFlags Flags;
            protected ModelWrapperBase(EyeXComponentOverrideFlags flags)
            {
                Flags = flags;
            }
        }

        // Wrappers are used here to prevent the threading model delegates from being garbage collected while the EyeX engine is using them.
        private class ThreadingModelWrapper : ModelWrapperBase
        {
            public ThreadingModel Model;

            /// <summary>
            /// A null model maps to None, so the engine uses its default threading component.
            /// </summary>
            public ThreadingModelWrapper(IThreadingModel threadingModel)
                : base(threadingModel != null ? EyeXComponentOverrideFlags.ThreadingModel : EyeXComponentOverrideFlags.None)
            {
                Model = new ThreadingModel
                {
                    CreateThread = (worker, threadWorkerParam, userParam) => threadingModel.CreateThread(
                        () => worker(threadWorkerParam)),
                    GetCurrentThreadId = (userParam) => threadingModel.GetCurrentThreadId(),
                    JoinThread = (threadId, userParam) => new EyeXBoolean(threadingModel.JoinThread(threadId)).integerValue,
                    DeleteThread = (threadId, userParam) => new EyeXBoolean(threadingModel.DeleteThread(threadId)).integerValue,
                    DeleteModel = (userParam) =>
                    {
                    }
                };
            }
        }

        // Wrappers are used here to prevent the logging model delegates from being garbage collected while the EyeX engine is using them.
        private class LoggingModelWrapper : ModelWrapperBase
        {
            public LoggingModel Model;

            public LoggingModelWrapper(ILoggingModel loggingModel)
                : base(loggingModel != null ? EyeXComponentOverrideFlags.LoggingModel : EyeXComponentOverrideFlags.None)
            {
                LogCallback logStatementWriter = (level, scope, message, userParam) =>
                {
                    try
                    {
                        loggingModel.Write(level, scope, message);
                    }
                    catch
                    {
                        // User code failure
                        // It seems to be a bad idea to emit logging that in turn might fail and so on, let's simply ignore the failure. 
                    }
                };

                Model = new LoggingModel { Targets = loggingModel != null ? loggingModel.Targets : LogTarget.None, Log = logStatementWriter };
            }
        }

        // Wrappers are used here to prevent the scheduling model delegates from being garbage collected while the EyeX engine is using them.
        private class SchedulingModelWrapper : ModelWrapperBase
        {
            public SchedulingModel Model;

            public SchedulingModelWrapper(ISchedulingModel schedulingModel)
                : base(schedulingModel != null ? EyeXComponentOverrideFlags.SchedulingModel : EyeXComponentOverrideFlags.None)
            {
                // With no scheduling model, CallingThread is used, so the application has to call
                // Context.PerformScheduledJobs regularly.
                Model = new SchedulingModel { Mode = schedulingModel != null ? schedulingModel.Mode : SchedulingMode.CallingThread };
            }
        }

        // Wrappers for all providers are instantiated to prevent their delegates from being garbage collected.
        private readonly ThreadingModelWrapper _threadingModelWrapper;
        /// <summary>
        /// Readonly fields keep the wrappers, and the delegates inside their Model values,
        /// reachable for as long as this Environment lives.
        /// </summary>
        private readonly LoggingModelWrapper _loggingModelWrapper;
        private readonly SchedulingModelWrapper _schedulingModelWrapper;

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="loggingModel">Partner implementation of the logging model. Null to use default implementation.</param>
        /// <param name="threadingModel">Partner implementation of the threading model. Null to use default implementation.</param>
        /// <param name="schedulingModel">Partner implementation of the scheduling model. Null to use default implementation.</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        protected Environment(ILoggingModel loggingModel, IThreadingModel threadingModel, ISchedulingModel schedulingModel)
        {
            _loggingModelWrapper = new LoggingModelWrapper(loggingModel);
            _threadingModelWrapper = new ThreadingModelWrapper(threadingModel);
            _schedulingModelWrapper = new SchedulingModelWrapper(schedulingModel);
            // Each wrapper contributes its flag only when a model was supplied. For example, a
            // logging model alone gives LoggingModel | None | None = LoggingModel.
            var flags = _threadingModelWrapper.Flags | _loggingModelWrapper.Flags | _schedulingModelWrapper.Flags;
            // The models are passed by reference to the wrappers' own fields, which outlive this
            // call.
            try
            {
                InteropHelper.Validate(EyeX.InitializeEyeX(flags, ref _loggingModelWrapper.Model, ref _threadingModelWrapper.Model, ref _schedulingModelWrapper.Model, IntPtr.Zero), ResultCode.EyeXAlreadyInitialized);
            }
            catch
            {
                // This instance never owned the engine, so its finalizer must not uninitialize it.
                GC.SuppressFinalize(this);
                throw;
            }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize()
        {
            // Every overload ends in the protected constructor, so each call performs a native
            // initialization.
            return Initialize(null, null, null);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="logWriter">the target for log statements</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(LogWriterHandler logWriter)
        {
            return Initialize(new CustomLoggingModel(logWriter), null, null);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="logTargets">the target for log statements</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(LogTarget logTargets)
        {
            return Initialize(new BasicLoggingModel(logTargets), null, null);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="logTargets">the target for log statements</param>
        /// <param name="schedulingMode">the basic scheduling mode</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(LogTarget logTargets, SchedulingMode schedulingMode)
        {
            return Initialize(new BasicLoggingModel(logTargets), null, new BasicSchedulingModel(schedulingMode));
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="schedulingMode">the basic scheduling mode</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(SchedulingMode schedulingMode)
        {
            return Initialize(null, null, new BasicSchedulingModel(schedulingMode));
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="logTargets">the target for log statements</param>
        /// <param name="threadingModel">state managed implementation of a threading model</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(LogTarget logTargets, IThreadingModel threadingModel)
        {
            return Initialize(new BasicLoggingModel(logTargets), threadingModel, null);
        }

        /// <summary>
        /// Initializes an instance of the <see cref="Environment"/> class.
        /// </summary>
        /// <param name="loggingModel">state managed implementation of a logging model</param>
        /// <param name="threadingModel">state managed implementation of a threading model</param>
        /// <param name="schedulingModel">state managed implementation of a scheduling model</param>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the EyeX engine has already been initialized.
        /// </exception>
        public static Environment Initialize(ILoggingModel loggingModel, IThreadingModel threadingModel, ISchedulingModel schedulingModel)
        {
            return new Environment(loggingModel, threadingModel, schedulingModel);
        }

        /// <summary>
        /// Returns the EyeX availability.
        /// </summary>
        /// <returns></returns>
        public static EyeXAvailability GetEyeXAvailability()
        {
            EyeXAvailability eyeXAvailability;
            InteropHelper.Validate(EyeX.GetEyeXAvailability(out eyeXAvailability));
            return eyeXAvailability;
        }

        /// <summary>
        /// Releases native resources held by this object.
        /// </summary>
        protected override void DisposeNativeResources()
        {
            // Runs on both Dispose and finalization. DisposableBase makes sure it runs at most
            // once per instance.
            EyeX.UninitializeEyeX();
        }
    }
}
