/*
 * Calls operations of a service reached over a local named pipe and retries when communication
 * fails. Each attempt opens a new channel from one shared factory, runs the caller's action on it
 * and closes it. Any failure aborts that channel, and the next attempt comes after a one-second
 * pause.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using log4net;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Common
{
    public class EyeXInteractionApplicationServiceClient
    {
        /// <summary>
        /// Built once in the constructor and reused by every attempt; only the channels it creates
        /// belong to a single attempt.
        /// </summary>
        private readonly ChannelFactory<IEyeXInteractionApplicationService> _pipeFactory;

        public EyeXInteractionApplicationServiceClient()
        {
            _pipeFactory = new ChannelFactory<IEyeXInteractionApplicationService>(new NetNamedPipeBinding(),
                                                                                  new EndpointAddress("net.pipe://localhost/EyeXInteraction/ApplicationService"));
        }

        /// <summary>
        /// With the default of 3, three endpoint-not-found failures in a row rethrow on the third
        /// attempt, after two one-second pauses. If the last attempt ends in a
        /// CommunicationException or a TimeoutException, the loop runs out and the task completes
        /// with no exception. A retries value of zero or less never calls method.
        /// </summary>
        public async Task CallWcfServiceWithRetryAsync(Action<IEyeXInteractionApplicationService> method, int retries = 3)
        {
            int countEndpointNotFoundExceptions = 0;

            for (var i = 0; i < retries; i++)
            {
                var channel = _pipeFactory.CreateChannel();
                var clientChannel = (IClientChannel) channel;
                try
                {
                    method(channel);
                    // Close is inside the try, so a failure while closing is handled like a failed
                    // call, and method may then run a second time.
                    clientChannel.Close();

                    // No exceptions, so we're done
                    break;
                }
                catch (EndpointNotFoundException ex)
                {
                    // Endpoint not found occurs when the process is not running, or if the connection hangs.
                    clientChannel.Abort();

                    // This catch must stay ahead of the CommunicationException one, because
                    // EndpointNotFoundException derives from it. Only this kind of failure counts
                    // toward the rethrow limit.
                    countEndpointNotFoundExceptions++;
                    if(countEndpointNotFoundExceptions >= retries)
                    {
                        throw;
                    }
                    this.LogInfo("Ignored exception invoking service method", ex);
                }
                catch(CommunicationException ex)
                {
                    this.LogInfo("Ignored exception invoking service method", ex);
                    clientChannel.Abort();
                }
                catch(TimeoutException ex)
                {
                    this.LogInfo("Ignored exception invoking service method", ex);
                    clientChannel.Abort();
                }
                catch(Exception ex)
                {
                    this.LogError("Exception invoking service method", ex);
                    clientChannel.Abort();
                    throw;
                }

                // Reached only after a handled failure, because a successful call breaks out of
                // the loop before this line.
                await Task.Delay(1000);
            }
        }
    }
}
