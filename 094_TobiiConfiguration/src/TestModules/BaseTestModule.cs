using System;
using System.Windows;
using System.Windows.Threading;
using Tobii.EyeTracking.Integration.Framework;
using IntegrationId = Tobii.EyeTracking.Integration.Framework.IntegrationId;
using Tobii.EyeTracking.Integration.Framework.Wpf;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Configuration.TestModules
{
    /// <summary>
    /// A base test module that can be used by the test automation system.
    /// </summary>
    public class BaseTestModule : ITestModule
    {
        /// <summary>
        /// Perform a Text input in a testmodule, using an id
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        /// <param name="text"></param>
        public void SetItemValue(string integrationId, IntegrationId.IntegrationType type, string text)
        {
            // Result stays Success unless the dispatcher delegate overwrites it, so a failure from
            // the UI call is the only thing that makes this method throw.
            Result result = Result.Success;
            // WPF elements may only be touched on the UI thread; Invoke blocks the calling test
            // thread until the delegate has run there.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.SetItemValue(integrationId, type, text);
                return result;
            }));

            // Failures are not returned to the caller; any non-success result becomes an
            // IntegrationException.
            if (result != Result.Success)
                throw new IntegrationException(result);
        }

        /// <summary>
        /// Perform a MouseEnter action in a testmodule, using an id
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        public void MouseEnterItem(string integrationId, IntegrationId.IntegrationType type)
        {
            Result result = Result.Success;
            // Each test action is logged before it is marshalled, so the log shows the request
            // even when the UI call fails.
            this.LogInfo($"IntegrationTests: Mouse Enter Event {integrationId} of type {type}");

            // The same pattern as SetItemValue: run on the dispatcher synchronously, capture the
            // result, and throw outside the UI thread.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.MouseEnterEvent(integrationId, type);
                return result;
            }));

            if (result != Result.Success)
                throw new IntegrationException(result);
        }

        /// <summary>
        /// Validates that the Items text contains the defined text
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        public void MatchTextInItem(string integrationId, IntegrationId.IntegrationType type)
        {
            Result result = Result.Success;
            this.LogInfo($"IntegrationTests: Match text {integrationId} of type {type}");

            // MatchItemText reports a mismatch through its result code, which is turned into an
            // exception below.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.MatchItemText(integrationId, type);
                return result;
            }));

            if (result != Result.Success)
                throw new IntegrationException(result);
        }

        /// <summary>
        /// Perform a Click
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        public void ClickItem(string integrationId, IntegrationId.IntegrationType type)
        {
            Result result = Result.Success;
            this.LogInfo($"IntegrationTests: ClickItem {integrationId} of type {type}");

            // Invoke is synchronous, so the click has been processed on the UI thread by the time
            // the result check runs.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.ClickItem(integrationId, type);
                return result;
            }));
            if (result != Result.Success)
                throw new IntegrationException(result);
        }

        /// <summary>
        /// Gets the visual state of a WPF item
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        /// <returns></returns>
        public string GetTestModuleState(string integrationId, IntegrationId.IntegrationType type)
        {
            Result result = Result.Success;
            // State starts empty and is only replaced by the out value written inside the
            // delegate.
            string state = string.Empty;
            this.LogInfo($"IntegrationTests: GetTestModuleState of {integrationId} of type {type}");

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.GetItemState(integrationId, type, out state);
                return result;
            }));

            // When the result is a failure the caller never gets a partial state; the exception
            // replaces the return value.
            if (result != Result.Success)
                throw new IntegrationException(result);
            return state;
        }

        /// <summary>
        /// Gets item Value based on FindBy criteria
        /// </summary>
        /// <param name="integrationId">Generic Id that has to be associated with the WPF element</param>
        /// <param name="type">type can be used to show in what context is the integration Id is used</param>
        /// <param name="findBy"></param>
        /// <returns></returns>
        public string GetItemStateBy(string integrationId, IntegrationId.IntegrationType type, IntegrationId.FindBy findBy)
        {
            Result result = Result.Success;
            string state = string.Empty;

            // Unlike the other actions, this lookup writes no log entry before it runs.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Func<Result>(delegate
            {
                result = WpfTestModuleUtils.GetItemStateFindBy(integrationId, type, out state, findBy);
                return result;
            }));

            if (result != Result.Success)
                throw new IntegrationException(result);
            return state;
        }

        /// <summary>
        /// Gets the test module ID.
        /// </summary>
        /// <value>
        /// The test module ID.
        /// </value>
        public string TestModuleId => IntegrationId.TestModule.Base;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // Intentionally left blank.
        }
    }
}
