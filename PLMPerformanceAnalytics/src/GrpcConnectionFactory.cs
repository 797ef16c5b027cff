/*
 * Creates gRPC channels to the application service, either over a local named pipe or over plain
 * HTTP to a host and port, and probes whether the service answers. Every overload that takes no
 * transport details ends in the CreateGrpcChannel that takes a configuration, a timeout and an out
 * URL; that overload reads host and port from the service configuration and chooses the transport.
 * Named-pipe channels send each HTTP connection through a NamedPipesConnectionFactory callback.
 * The availability checks open a channel, make one ServerStatus status call, and report success or
 * the caught exception as a tuple; the synchronous variants block on the async ones with useAsync
 * false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

using Grpc.Core;
using Grpc.Net.Client;

using Valsalor.Library.Infrastructure.Logging;

using PLMPerformanceAnalytics.Data;

using PLMPerformanceAnalytics.Rpc.ServerStatusService;

namespace PLMPerformanceAnalytics
{

    public static class GrpcConnectionFactory
    {

        static readonly ILogger log = LogManager.GetLogger();

        public static GrpcChannel CreateGrpcChannel(TimeSpan? timeout = null)
        {
            var applicationConfiguration = ApplicationConfiguration.Instance;
            // A null timeout becomes RpcExtensions.DefaultConnectionTimeout, and the resolved URL
            // is discarded.
            return CreateGrpcChannel(applicationConfiguration, timeout ?? RpcExtensions.DefaultConnectionTimeout, out _);
        }

        public static GrpcChannel CreateGrpcChannel(out string remoteUrl)
        {
            var applicationConfiguration = ApplicationConfiguration.Instance;
            return CreateGrpcChannel(applicationConfiguration, RpcExtensions.DefaultConnectionTimeout, out remoteUrl);
        }

        public static GrpcChannel CreateGrpcChannel(TimeSpan timeout, out string remoteUrl)
        {
            var applicationConfiguration = ApplicationConfiguration.Instance;
            return CreateGrpcChannel(applicationConfiguration, timeout, out remoteUrl);
        }

        public static GrpcChannel CreateGrpcChannel(ApplicationConfiguration applicationConfiguration, TimeSpan? timeout = null)
        {
            return CreateGrpcChannel(applicationConfiguration, timeout ?? RpcExtensions.DefaultConnectionTimeout, out _);
        }

        public static GrpcChannel CreateGrpcChannel(ApplicationConfiguration applicationConfiguration, out string remoteUrl)
        {
            return CreateGrpcChannel(applicationConfiguration, RpcExtensions.DefaultConnectionTimeout, out remoteUrl);
        }

        public static GrpcChannel CreateGrpcChannel(ApplicationConfiguration applicationConfiguration, TimeSpan timeout, out string remoteUrl)
        {
            var serviceCfg = applicationConfiguration.ServiceConfiguration;
            string host = serviceCfg.ApplicationServiceHost;
            int port = serviceCfg.ApplicationServicePort;
            log.Trace("{0}: Host={1}, Port={2}", nameof(CreateGrpcChannel), host, port);
            // The local probe opens its own short-lived pipe channel and makes a status call, so
            // creating a channel for a local host name costs one extra round trip.
            if (HostInformation.IsLocalHostName(host) && IsLocalApplicationServiceAvailable())
                return CreateGrpcNamedPipesChannel(out remoteUrl);
            else if (!string.IsNullOrEmpty(host))
                return CreateGrpcIpChannel(host, port, timeout, out remoteUrl);
            else 
                return CreateGrpcNamedPipesChannel(Model.Constants.GrpcNamedPipesChannelName, out remoteUrl);
        }

        public static GrpcChannel CreateGrpcNamedPipesChannel(out string remoteUrl)
        {
            return CreateGrpcNamedPipesChannel(Model.Constants.GrpcNamedPipesChannelName, out remoteUrl);
        }

        /// <summary>
        /// The address given to GrpcChannel.ForAddress only supplies the scheme and authority of
        /// the HTTP requests. ConnectCallback replaces the socket connect, so all traffic goes over
        /// the pipe named pipeName.
        /// </summary>
        public static GrpcChannel CreateGrpcNamedPipesChannel(string pipeName, out string remoteUrl)
        {
            log.Debug("Creating new named pipes gRPC channel with name \"{0}\"", pipeName);
            log.Trace("Creating new {0}...", nameof(NamedPipesConnectionFactory));
            var namedPipesConnectionFactory = new NamedPipesConnectionFactory(pipeName);
            log.Trace("Creating new {0}...", nameof(SocketsHttpHandler));
            var socketsHandler = new SocketsHttpHandler
            {
                ConnectCallback = namedPipesConnectionFactory.ConnectAsync
            };
            log.Trace("Creating new {0}...", nameof(GrpcChannel));
            var channel = GrpcChannel.ForAddress("http://localhost", new GrpcChannelOptions
            {
                HttpHandler = socketsHandler,
                DisposeHttpClient = true
            });
            remoteUrl = $"pipe://{pipeName}";
            log.Trace("Returning channel to remoteUrl: {0}", remoteUrl);
            return channel;
        }

        public static GrpcChannel CreateGrpcIpChannel(string hostname, int port, TimeSpan timeout, out string remoteUrl)
        {
            return CreateGrpcIpChannel($"http://{hostname}:{port}", timeout, out remoteUrl);
        }

        public static GrpcChannel CreateGrpcIpChannel(IPEndPoint endpoint, TimeSpan timeout, out string remoteUrl)
        {
            return CreateGrpcIpChannel($"http://{endpoint.Address}:{endpoint.Port}", timeout, out remoteUrl);
        }

        /// <summary>
        /// ConnectTimeout bounds only the connection setup, by the timeout argument, while
        /// HttpClient.Timeout limits every request sent through this client to 10 seconds. A proxy
        /// is never used and responses are not decompressed. usedRemoteUrl just echoes the input.
        /// </summary>
        public static GrpcChannel CreateGrpcIpChannel(string remoteUrl, TimeSpan timeout, out string usedRemoteUrl)
        {
            log.Debug("Creating new TCP gRPC channel to remote URL \"{0}\"", remoteUrl);
            log.Trace("Creating new {0}...", nameof(SocketsHttpHandler));
            var socketsHandler = new SocketsHttpHandler
            {
                UseProxy = false,
                ConnectTimeout = timeout,
                AutomaticDecompression = DecompressionMethods.None,
            };
            log.Trace("Creating new {0}...", nameof(HttpClient));
            var httpClient = new HttpClient(socketsHandler)
            {
                Timeout = TimeSpan.FromSeconds(10)
            };
            log.Trace("Creating new {0}...", nameof(GrpcChannel));
            var channel = GrpcChannel.ForAddress(remoteUrl, new GrpcChannelOptions
            {
                HttpClient = httpClient,
                DisposeHttpClient = true,
            });
            usedRemoteUrl = remoteUrl;
            log.Trace("Returning channel to remoteUrl: {0}", usedRemoteUrl);
            return channel;
        }

        public static bool IsApplicationServiceAvailable()
        {
            return IsApplicationServiceAvailable(out _);
        }

        /// <summary>
        /// Uses the configured transport with the default timeout and disposes the channel after
        /// the single check; the exception is null on success.
        /// </summary>
        public static bool IsApplicationServiceAvailable([MaybeNullWhen(true)] out Exception notAvailableException)
        {
            using var channel = CreateGrpcChannel(ApplicationConfiguration.Instance);
            return CheckGrpcChannelCanConnect(channel, out notAvailableException);
        }

        public static async Task<(bool, Exception)> IsApplicationServiceAvailableAsync()
        {
            // Awaiting inside the using keeps the channel alive until the status call finishes;
            // returning the task directly would dispose the channel while the call was still
            // running.
            using var channel = CreateGrpcChannel(ApplicationConfiguration.Instance);
            return await CheckGrpcChannelCanConnectAsync(channel);
        }

        public static bool IsLocalApplicationServiceAvailable()
        {
            return IsLocalApplicationServiceAvailable(out _);
        }

        public static bool IsLocalApplicationServiceAvailable([MaybeNullWhen(true)] out Exception notAvailableException)
        {
            (bool result, Exception exception) = IsLocalApplicationServiceAvailableAsync(false).Result;
            notAvailableException = exception;
            return result;
        }

        /// <summary>
        /// Always probes the fixed pipe name from Model.Constants, whatever the configuration says.
        /// Exceptions from creating the channel or from the check come back as (false, ex) and are
        /// not thrown.
        /// </summary>
        public static async Task<(bool, Exception)> IsLocalApplicationServiceAvailableAsync(bool useAsync = true)
        {
            try
            {
                log.Trace("Creating new named pipes channel to detect if connection is possible...");
                using var channel = CreateGrpcNamedPipesChannel(Model.Constants.GrpcNamedPipesChannelName, out _);
                log.Trace("Checking if connection through the named pipe channel is possible...");
                (bool, Exception) result = await CheckGrpcChannelCanConnectAsync(channel, useAsync);
                log.Debug("Checked connection using named pipe channel: {0}", result);
                return result;
            }
            catch (Exception ex)
            {
                return (false, ex);
            }
        }

        static bool CheckGrpcChannelCanConnect(ChannelBase channel, [MaybeNullWhen(returnValue: true)] out Exception cannotConnectException)
        {
            (bool result, Exception exception) = CheckGrpcChannelCanConnectAsync(channel, false).Result;
            cannotConnectException = exception;
            return result;
        }

        /// <summary>
        /// Any exception, from a pipe timeout to an RpcException, becomes (false, ex). Success only
        /// means the status call returned; the reply itself is not inspected.
        /// </summary>
        static async Task<(bool, Exception)> CheckGrpcChannelCanConnectAsync(ChannelBase channel, bool useAsync = true)
        {
            try
            {
                var client = new ServerStatus.ServerStatusClient(channel);
                if (useAsync)
                    await client.GetStatusAsync(new());
                else
                    client.GetStatus(new());
                return (true, null);
            }
            catch (Exception ex)
            {
                return (false, ex);
            }
        }

        /// <summary>
        /// Serves as SocketsHttpHandler.ConnectCallback. Each connection the handler needs opens a
        /// new client stream to the named pipe on the local machine (".").
        /// </summary>
        class NamedPipesConnectionFactory
        {

            static readonly ILogger log = LogManager.GetLogger();

            readonly string pipeName;

            readonly TimeSpan connectionTimeout;

            public NamedPipesConnectionFactory(string pipeName)
            {
                this.pipeName = pipeName;
                // Fixed at 50 ms with no constructor parameter to change it. A pipe server that
                // answers more slowly fails the local probe, and a local host name then falls
                // through to TCP.
                connectionTimeout = TimeSpan.FromMilliseconds(50);
            }

            /// <summary>
            /// The connection context is ignored, so every connection goes to the same pipe.
            /// </summary>
            public async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext _, CancellationToken cancellationToken = default)
            {
                log.Trace("Creating new {0}...", nameof(NamedPipeClientStream));
                var clientStream = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut, PipeOptions.WriteThrough | PipeOptions.Asynchronous, TokenImpersonationLevel.Anonymous);
                try
                {
                    // The linked token cancels the connect when the caller cancels or when 50 ms
                    // have passed; Task.Delay of the same length races the connect below.
                    using var timeoutCts = new CancellationTokenSource(connectionTimeout);
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

                    log.Trace("Connecting asynchronously using named pipe...");
                    var connectTask = clientStream.ConnectAsync(linkedCts.Token);
                    // If the connect task wins, awaiting it rethrows its own failure into the
                    // catch. Otherwise the caller's cancellation is checked before the timeout, so
                    // it is reported as OperationCanceledException even when both have fired.
                    if (await Task.WhenAny(connectTask, Task.Delay(connectionTimeout, linkedCts.Token)) == connectTask)
                    {
                        log.Trace("Returning connected named pipe channel.");
                        await connectTask;
                        return clientStream;
                    }
                    else
                    {
                        if (cancellationToken.IsCancellationRequested)
                            throw new OperationCanceledException("The connect operation was canceled by the caller.", cancellationToken);
                        else if (timeoutCts.IsCancellationRequested)
                            throw new RpcConnectionTimeoutException($"Failed to connect within the timeout of {connectionTimeout.TotalSeconds} seconds.");
                        else
                            throw new Exception("The connect operation failed due to an unknown reason.");
                    }
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Failed to connect the named pipe: {0}", ex.Message);
                    // The stream is disposed only on failure; on success it is returned to the
                    // HTTP handler, which uses it as the connection.
                    await clientStream.DisposeAsync();
                    // A bare rethrow keeps the exception type, so callers still see
                    // RpcConnectionTimeoutException or OperationCanceledException.
                    throw;
                }
            }
        }
    }
}
