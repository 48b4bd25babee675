/*
 * Talks to the update server over REST. UpdateUrl builds a RestSharp client for a base URL and
 * records whether that worked. Each Get method sends a GET to a fixed relative path and
 * deserializes the JSON body into a ServerVersionResponse. If the client is unconfigured, the
 * response fails or an exception is thrown, GetResponse returns the text "{}", so callers get
 * whatever FromJson makes of an empty object instead of an exception. DownloadFile fetches files
 * separately with WebClient.
 */
using System;
using System.Runtime.CompilerServices;
using System.Net;
using RestSharp;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Client
{
    internal class ServiceClient : IServiceClient
    {
        private const string ClassId = nameof(ServiceClient);

        private const string EmptyJsonString = "{}";

        private readonly ILog _log;

        /// <summary>
        /// Gates every GET. While it is false, requests are not sent and "{}" is returned.
        /// </summary>
        private bool _isConfigured;

        private IRestClient _restClient;

        public ServiceClient(ILog log, string serverUrl)
        {
            _log = log;

            // Called here so the client is ready at once. The return value is dropped because the
            // state lives in _isConfigured.
            UpdateUrl(serverUrl);
        }

        public bool UpdateUrl(string serverUrl)
        {
            // A URL failing this check marks the client unconfigured but keeps any previous
            // _restClient, so later GETs still return "{}".
            _isConfigured = serverUrl.IsNotWhitespace();

            if (!_isConfigured)
            {
                _log.WarnCallerData(ClassId, $"ServiceClient is not configured properly. Server URL=[{serverUrl}]!");
                return false;
            }

            try
            {
                _restClient = new RestClient(serverUrl);

                _log.TraceCallerData(ClassId, $"Server=[{_restClient.BaseUrl}]. IsConfigured=[{_isConfigured}]");
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, $"Exception during initialization of rest client! Server URL=[{serverUrl}].", e);

                // If building the client throws, the client is also treated as unconfigured.
                _isConfigured = false;
            }
            return _isConfigured;
        }

        public ServerVersionResponse GetCurrentInstaller() => GetParsedResponse<ServerVersionResponse>(ServiceUrls.CurrentPhoenixInstaller);

        public ServerVersionResponse GetCurrentVersion() => GetParsedResponse<ServerVersionResponse>(ServiceUrls.CurrentPhoenixRelease);

        public ServerVersionResponse GetCurrentUpdater() => GetParsedResponse<ServerVersionResponse>(ServiceUrls.CurrentUpdater);

        public ServerVersionResponse GetNeuralClassifiers() => GetParsedResponse<ServerVersionResponse>(ServiceUrls.NeuralClassifiersYolo);

        public void DownloadFile(string link, string destination)
        {
            _log.DebugCallerData(ClassId, $"Link=[{link}]. Destination=[{destination}]");

            using (var webClient = new WebClient())
            {
                // Sends the process user's Windows credentials for servers that require integrated
                // authentication.
                webClient.Credentials = CredentialCache.DefaultNetworkCredentials;

                // Exceptions from the download propagate to the caller, unlike the GET methods.
                webClient.DownloadFile(link, destination);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling Get method, so the log line names it instead of
        /// this helper.
        /// </summary>
        private T GetParsedResponse<T>(string url, [CallerMemberName] string method = "")
        {
            var response = GetResponse(url);

            var parsedResponse = ParseResponse<T>(response);

            _log.DebugCallerData(ClassId, $"Response=[{parsedResponse.ToJson()}]", method);

            return parsedResponse;
        }

        private string GetResponse(string url)
        {
            if (!_isConfigured)
            {
                return EmptyJsonString;
            }

            try
            {
                var request = new RestRequest(url, Method.GET, DataFormat.Json);

                var response = _restClient.Execute(request);

                _log.TraceCallerData(ClassId, $"Response=[{response.IsSuccessful}], [{response.StatusCode}], [{response.Content}]");

                if (!response.IsSuccessful)
                {
                    _log.WarnCallerData(ClassId, $"Error=[{response.ErrorMessage}], [{response.ErrorException}]");

                    return EmptyJsonString;
                }

                return response.Content;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, "Exception during getting current version from server!", e);

                return EmptyJsonString;
            }
        }

        /// <summary>
        /// No shown caller sets allowEmptyResponse, so every "{}" fallback is logged as a warning
        /// before it is parsed. A null body returns default(T).
        /// </summary>
        private T ParseResponse<T>(string json, bool allowEmptyResponse = false)
        {
            if (json == null)
            {
                _log.WarnCallerData(ClassId, "Response is null.");

                return default(T);
            }

            if (!allowEmptyResponse && json == EmptyJsonString)
            {
                _log.WarnCallerData(ClassId, $"Response is empty. Response=[{json}]");
            }

            return json.FromJson<T>();
        }
    }

    /// <summary>
    /// Relative paths that the request resolves against the client's base URL. For example,
    /// CurrentUpdater is "api/phoenix/Updater".
    /// </summary>
    public static class ServiceUrls
    {
        private const string PhoenixApiBase = "api/phoenix";

        private const string NeuralClassifiersApiBase = "api/neural_classifiers";

        public static readonly string CurrentPhoenixInstaller = $"{PhoenixApiBase}/ComputerControlMsi";

        public static readonly string CurrentPhoenixRelease = $"{PhoenixApiBase}/Phoenix";

        public static readonly string CurrentUpdater = $"{PhoenixApiBase}/Updater";

        public static readonly string NeuralClassifiersYolo = $"{NeuralClassifiersApiBase}/yolov3-tiny";
    }
}
