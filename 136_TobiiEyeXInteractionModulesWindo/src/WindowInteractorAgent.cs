/*
 * Base for agents that supply interactors for one window, or for any window when their handle is
 * zero. Subclasses provide the handle, the suspension state and the interactor lookups. The
 * process agent calls the registration and query hooks, which do nothing by default.
 * CreateInteractor builds interactors whose ids carry this agent's Id as a prefix.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Automation;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal abstract class WindowInteractorAgent : DisposableBaseWithoutFinalizer
    {
        public WindowInteractorAgent(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }

        /// <summary>
        /// A zero handle means the agent answers for every window id in a query.
        /// </summary>
        public virtual bool AcceptsQueriesForAnyWindowHandle => WindowHandle == IntPtr.Zero;

        public abstract IntPtr WindowHandle { get; }

        public abstract IEnumerable<WindowsCoreInteractor> Interactors { get; }

        public abstract bool IsSuspended { get; }

        public virtual void OnProcessAgentRegistered(int processId) { }

        public virtual void OnProcessAgentUnregistered(int processId) { }
        
        public virtual void OnQuery(IEnumerable<IntPtr> windowHandles) { }
        public virtual void OnQuery(int processId) { }

        public virtual WindowsCoreInteractor CreateInteractor(Rectangle bounds, IntPtr windowHandle = default(IntPtr), string id = null, AutomationElementWrapper automationElement = null)
        {
            // Without an explicit id, the bounds form it: X=10, Y=20, Width=30, Height=40 gives
            // "10-20-40-30", with height before width.
            var identifier = id != null
                ? new WindowsCoreInteractor.Identifier(this, id)
                : new WindowsCoreInteractor.Identifier(this, bounds);

            // An agent that accepts any handle has no handle of its own to fall back on, so the
            // caller must supply one.
            if (windowHandle == default(IntPtr) && AcceptsQueriesForAnyWindowHandle)
            {
                throw new ArgumentNullException(nameof(windowHandle),
                    "WindowHandle should not be 'default' when agent AcceptsQueriesForAnyWindowHandle");
            }

            // Otherwise a missing handle falls back to the agent's own window.
            windowHandle = windowHandle != default(IntPtr) ? windowHandle : WindowHandle;
            return new WindowsCoreInteractor(identifier, windowHandle, bounds)
            {
                AutomationElement = automationElement
            };
        }

        public abstract IEnumerable<WindowsCoreInteractor> GetInteractorsInRectangle(IEnumerable<IntPtr> windowHandles, Rectangle searchRectangle);

        public abstract WindowsCoreInteractor GetInteractorById(string id);
    }
}
