// Stand-in for the older HockeyApp crash-reporting client core (HockeyApp.HockeyClient and the
// interfaces that the caller's own extension methods reach through HockeyApp.Internal). There is
// no crash or feedback server here: handled exceptions are kept as crash reports in memory and
// none is ever sent.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using HockeyApp.Internal;

namespace HockeyApp
{
    public interface IHockeyClient
    {
    }

    public interface IHockeyClientConfigurable
    {
    }

    public interface IHockeyPlatformHelper
    {
    }

    public interface IFeedbackThread
    {
    }

    public sealed class HockeyClient : IHockeyClient, IHockeyClientConfigurable, IHockeyClientInternal
    {
        private static readonly HockeyClient Instance = new HockeyClient();

        private readonly List<Exception> _crashes = new List<Exception>();

        public static IHockeyClient Current => Instance;

        public string AppIdentifier { get; set; }

        public IHockeyPlatformHelper PlatformHelper { get; set; }

        public void HandleException(Exception exception)
        {
            lock (_crashes)
            {
                _crashes.Add(exception);
            }
        }

        public void CheckForInitialization()
        {
            if (string.IsNullOrEmpty(AppIdentifier) || PlatformHelper == null)
            {
                throw new InvalidOperationException("The HockeyClient has not been initialized.");
            }
        }

        public IFeedbackThread CreateNewFeedbackThread()
        {
            return new FeedbackThread();
        }

        /// <summary>
        /// No feedback server can be reached, so no thread is found for the token.
        /// </summary>
        public Task<IFeedbackThread> OpenFeedbackThreadAsync(string feedbackToken)
        {
            return Task.FromResult<IFeedbackThread>(null);
        }

        public Task<bool> AnyCrashesAvailableAsync()
        {
            lock (_crashes)
            {
                return Task.FromResult(_crashes.Count > 0);
            }
        }

        /// <summary>
        /// No crash server can be reached, so nothing is sent and nothing is deleted.
        /// </summary>
        public Task<bool> SendCrashesAndDeleteAfterwardsAsync()
        {
            return Task.FromResult(false);
        }

        private sealed class FeedbackThread : IFeedbackThread
        {
        }
    }
}

namespace HockeyApp.Internal
{
    public interface IHockeyClientInternal
    {
        string AppIdentifier { get; set; }

        IHockeyPlatformHelper PlatformHelper { get; set; }

        void HandleException(Exception exception);

        void CheckForInitialization();

        IFeedbackThread CreateNewFeedbackThread();

        Task<IFeedbackThread> OpenFeedbackThreadAsync(string feedbackToken);

        Task<bool> AnyCrashesAvailableAsync();

        Task<bool> SendCrashesAndDeleteAfterwardsAsync();
    }
}
