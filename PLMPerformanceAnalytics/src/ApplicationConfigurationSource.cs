/*
 * Turns parsed command-line arguments into an ApplicationConfiguration by trying sources in a
 * fixed order: a remote application service, an explicit SQL server and database, a profile's JSON
 * configuration file under a root directory, the local application service (polled for about five
 * seconds), and finally an empty configuration in setup mode. Both service sources share one gRPC
 * path. The local and remote helpers each build a channel and hand it to a common method, which
 * calls GetConfiguration and parses the returned JSON. The public method reports failures as
 * exceptions, while the helpers return them as a fail reason. Parser messages are sent to a
 * scrollable WPF message box before parsing starts.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

using Google.Protobuf.WellKnownTypes;

using Grpc.Core;
using Grpc.Net.Client;

using Valsalor.Library.Infrastructure.Commandline;
using Valsalor.Library.Extensions.Core;

using VALSALOR.Tools;

using PLMPerformanceAnalytics.Data;

using Rpc = PLMPerformanceAnalytics.Rpc.ServerConfigurationService;
using PLMPerformanceAnalytics.Model;
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;


namespace PLMPerformanceAnalytics;

public static class ApplicationConfigurationSource
{
    /// <summary>
    /// Returns the configuration from the first source that applies, so earlier branches win even
    /// when later arguments are also present; if none applies it throws. Because cla is an out
    /// parameter, the parsed arguments are already written to the caller's variable when a later
    /// exception is thrown.
    /// </summary>
    public static ApplicationConfiguration GetFromCommandlineArguments(string[] args, out CommandlineArguments cla)
    {
        // redirect commandline parser output messages to our message box.
        CommandlineParser.ShowMessageDelegate = ShowMessage;
        
        // first try to parse the commandline.
        if (!CommandlineArguments.TryParse(args, out cla, out string message))
        {
            // Parse failures become an exception that carries the parser's message, so nothing
            // below runs on invalid or conflicting arguments.
            throw new Exception($"Failed to parse the command line arguments: {message}");
        }

        // This is checked before any mode is chosen. A help-file request stops configuration with
        // a dedicated exception whose HelpFile tells the caller where to write.
        if (cla.WriteHelpFile is not null)
        {
            // this flow allows the application to write a file with content provided in the help to disk.
            throw new WriteHelpFileRequestException(cla.WriteHelpFile);
        }

        bool configureApplicationService = KeyboardApi.ShiftKeyDown;
        // AdminMode is set to true here, so every ApplicationConfiguration returned below carries
        // true whether or not the switch was given.
        cla.AdminMode = true;

        ServiceConfiguration? serviceConfiguration = null;

        // Remote service mode comes first. On success the configuration comes entirely from the
        // service, and the remaining arguments are not consulted.
        if (!string.IsNullOrEmpty(cla.ApplicationService))
        {
            // user requested to use a remote application service
            // Get the configuration from the service.
            if (!TryGetServiceConfigurationFromRemoteApplicationService(cla.ApplicationService, out serviceConfiguration, out string failReason))
            {
                throw new Exception($"Failed to get configuration from application service: {failReason}");
            }

            return new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.ApplicationService)
            {
                AdminMode = cla.AdminMode,
            };
        }

        // SqlServer and Database must both be non-empty. A missing SqlUser or password becomes an
        // empty string rather than null.
        if (!string.IsNullOrEmpty(cla.SqlServer) && !string.IsNullOrEmpty(cla.Database))
        {
            // user requested local mode and database parameters.
            serviceConfiguration = new ServiceConfiguration
            {
                DatabaseServer = cla.SqlServer,
                DatabaseName = cla.Database,

                ClientDbLogin = cla.SqlUser ?? "",
                ClientDbPassword = cla.EncryptedSqlPassword ?? "",
            };

            return new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.CommandlineArguments)
            {
                AdminMode = cla.AdminMode
            };
        }

        // Profile mode needs a root directory object and a non-empty profile name. TryGetFor also
        // requires that directory to exist on disk.
        if (   cla.PlmPerfRootDir != null 
            && !string.IsNullOrEmpty(cla.ProfileName))
        {
            // user requested local mode without database parameters.
            // use ApplicationPaths to find the configuration file.
            // if the configuration file is missing, ask the user to create one.
            if (!ApplicationPaths.TryGetFor(cla.PlmPerfRootDir, cla.ProfileName, out ApplicationPaths applicationPaths)) 
            {
                throw new Exception($"Failed to get application paths from PlmPerfRootDir='{cla.PlmPerfRootDir}' and ProfileName='{cla.ProfileName}'.");
            }

            if (!Directory.Exists(applicationPaths.PLMPerf_Root_DP))
            {
                throw new Exception($"The requested PLMPerf Root directory is missing: '{applicationPaths.PLMPerf_Root_DP}'");
            }

            // A missing profile directory or configuration file is only created when
            // ConfigureApplicationService or Setup was given; otherwise each missing piece is an
            // error.
            bool allowCreateProfileAndConfiguration = cla.ConfigureApplicationService || cla.Setup;
            // Carries a Yes from the directory prompt into the file check, so the user is asked at
            // most once when both the directory and the file are missing.
            bool confirmedCreateProfileAndConfiguration = false;
            if (!Directory.Exists(applicationPaths.CustomProfile_DP))
            {
                // the configuration file and its directory does not exist.
                // ask the user to create them.
                string message2 = $"The requested custom profile directory is missing: '{applicationPaths.CustomProfile_DP}'";
                if (!allowCreateProfileAndConfiguration)
                {
                    throw new Exception(message2);
                }

                // A No answer is reported as OperationCanceledException rather than a general
                // exception, which lets callers tell a user cancellation apart from a failure.
                confirmedCreateProfileAndConfiguration = WpfMessageBox.Show(
                    messageBoxText: message2 + "\nDo you want to create the profile along with an initial configuration?",
                    caption: "Service configuration",
                    buttons: MessageBoxButton.YesNo,
                    image: MessageBoxImage.Question,
                    defaultResult: MessageBoxResult.Yes) == MessageBoxResult.Yes;
                if (!confirmedCreateProfileAndConfiguration)
                {
                    throw new OperationCanceledException("User decided to not create profile and configuration.");
                }

                // create the directory
                Directory.CreateDirectory(applicationPaths.CustomProfile_DP);
            }

            string configurationFile = applicationPaths.ConfigurationFile_DPNE;
            if (!File.Exists(configurationFile))
            {
                // the configuration file does not exist.
                // ask the user to create it.
                string message2 = $"The service configuration file is missing: '{configurationFile}'";
                if (!allowCreateProfileAndConfiguration)
                {
                    throw new Exception(message2);
                }

                if (!confirmedCreateProfileAndConfiguration)
                {
                    confirmedCreateProfileAndConfiguration = WpfMessageBox.Show(
                        messageBoxText: message2 + "\nDo you want to create an initial configuration?",
                        caption: "Service configuration",
                        buttons: MessageBoxButton.YesNo,
                        image: MessageBoxImage.Question,
                        defaultResult: MessageBoxResult.Yes) == MessageBoxResult.Yes;
                }

                if (!confirmedCreateProfileAndConfiguration)
                {
                    throw new OperationCanceledException("User decided to not create profile and configuration.");
                }

                // After consent the path switches from ConfigurationFile_DPNE to the
                // ConfigurationFile property. That is the file read below and recorded in the
                // returned configuration.
                configurationFile = applicationPaths.ConfigurationFile;
            }

            // read the configuration file
            try
            {
                // Any read or parse error is wrapped with the file path, and the original
                // exception is kept as the inner exception.
                serviceConfiguration = ServiceConfiguration.FromJson(File.ReadAllText(configurationFile), true);
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to load configuration from '{configurationFile}': ", ex);
            }

            return new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.ConfigFile, configurationFile)
            {
                AdminMode = cla.AdminMode
            };
        }

        // no parameters where assigned
        // try to find local application service
        bool localServiceStarted = GrpcConnectionFactory.IsLocalApplicationServiceAvailable();
        // If the first probe fails, the loop sleeps one second before each further probe and stops
        // once five seconds have passed. For example, probes run at about 0, 1, 2, 3 and 4
        // seconds, and the sleep ending near 5 seconds breaks out without probing again.
        if (!localServiceStarted)
        {
            // wait a bit and repeat
            DateTime endTime = DateTime.Now.AddSeconds(5.0);
            do
            {
                Thread.Sleep(TimeSpan.FromSeconds(1.0));
                if (DateTime.Now > endTime)
                {
                    break;
                }

                localServiceStarted = GrpcConnectionFactory.IsLocalApplicationServiceAvailable();
            }
            while (!localServiceStarted);
        }

        // A reachable local service is used even when Setup was given, because this check runs
        // first.
        if (localServiceStarted)
        {
            // we found the application service - use it.
            if (!TryGetServiceConfigurationFromLocalApplicationService(out serviceConfiguration, out string failReason))
            {
                // something went wrong
                throw new Exception($"Failed to get configuration from application service: {failReason}");
            }

            return new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.ApplicationService)
            {
                AdminMode = cla.AdminMode,
            };
        }

        // When Setup is given and no other source applies, a default ServiceConfiguration is
        // returned so the user can start configuring.
        if (cla.Setup)
        {
            // give the user a chance to start config manipulation
            serviceConfiguration = new ServiceConfiguration();
            return new ApplicationConfiguration(serviceConfiguration, ServiceConfigurationSource.CommandlineArguments)
            {
                AdminMode = cla.AdminMode
            };
        }


        // Reached only when no argument set matched, no local service answered and Setup was not
        // given.
        throw new Exception($"Failed to create the application configuration.");
    }


    /// <summary>
    /// Probes the local service again before connecting, so a service that stopped after the
    /// caller's check yields a fail reason instead of a connection error.
    /// </summary>
    internal static bool TryGetServiceConfigurationFromLocalApplicationService([MaybeNullWhen(false)] out ServiceConfiguration? serviceConfiguration, [NotNullWhen(false)] out string? failReason)
    {
        serviceConfiguration = null;
        try
        {
            if (!GrpcConnectionFactory.IsLocalApplicationServiceAvailable())
            {
                failReason = "Local application service is not available.";
                return false;
            }

            TimeSpan namedPipeTimeout = TimeSpan.FromSeconds(5);
            using GrpcChannel channel = GrpcConnectionFactory.CreateGrpcNamedPipesChannel(out string _);
            // The named-pipe channel is disposed when this method returns, after the call has
            // finished. Exceptions rethrown by the shared method land in the catch below and
            // become the fail reason.
            return TryGetServiceConfigurationFromApplicationService(channel, out serviceConfiguration, out failReason);
        }
        catch (Exception ex)
        {
            failReason = ex.Message;
            return false;
        }
    }


    internal static bool TryGetServiceConfigurationFromRemoteApplicationService(string remoteUrl, [MaybeNullWhen(false)] out ServiceConfiguration? serviceConfiguration, [NotNullWhen(false)] out string? failReason)
    {
        serviceConfiguration = null;
        try
        {
            const RegexOptions regexOptions = RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
            const string regexPattern = @"^(\w+://)?(?<host>[^:]+)(:(?<port>\d+))?$";
            Match remoteAddressMatch = Regex.Match(remoteUrl, regexPattern, regexOptions);
            if (!remoteAddressMatch.Success)
            {
                failReason = $"ApplicationService not valid: must be 'host/ip' or 'host/ip:port', but is '{ remoteUrl }'";
                return false;
            }

            string host = remoteAddressMatch.Groups["host"].Value;
            // int.Parse throws on a digit run too long for int; the catch below turns that into
            // the fail reason.
            int port = remoteAddressMatch.Groups["port"].Success ? int.Parse(remoteAddressMatch.Groups["port"].Value) : 13003;

            // connectTimeout applies only to creating the channel. The configuration call itself
            // uses the timeout from GetTimeoutCallOptions.
            TimeSpan connectTimeout = TimeSpan.FromSeconds(5);
            using GrpcChannel? channel = GrpcConnectionFactory.CreateGrpcIpChannel(host, port, connectTimeout, out string reason);
            return TryGetServiceConfigurationFromApplicationService(channel, out serviceConfiguration, out failReason);
        }
        catch (Exception ex)
        {
            failReason = ex.Message;
            return false;
        }
    }


    /// <summary>
    /// Asks the service for its configuration as JSON and parses it. RPC failures return false with
    /// a reason. Any other failure, such as a JSON parse error, is rethrown as a new exception
    /// whose message joins all nested messages, one per line.
    /// </summary>
    private static bool TryGetServiceConfigurationFromApplicationService(GrpcChannel channel, [MaybeNullWhen(false)] out ServiceConfiguration? serviceConfiguration, [NotNullWhen(false)] out string? failReason)
    {
        serviceConfiguration = null;
        try
        {
            var client = new ServerConfiguration.ServerConfigurationClient(channel);
            var response = client.GetConfiguration(new Empty(), RpcExtensions.GetTimeoutCallOptions());

            serviceConfiguration = ServiceConfiguration.FromJson(response.ServiceConfigurationJson, false);

            failReason = null;
            return true;
        }
        catch (RpcException rpcEx)
            when (rpcEx.StatusCode.EqualsAnyOf(StatusCode.Cancelled, StatusCode.DeadlineExceeded))
        {
            // Cancelled and DeadlineExceeded are both reported with the same timeout message.
            failReason = "Connection to application service timed out.";
            return false;
        }
        catch (RpcException rpcEx)
        {
            failReason = rpcEx.Message;
            return false;
        }
        catch (Exception ex)
        {
            // The nested messages are flattened because the new exception carries no inner
            // exception; this keeps the inner details.
            failReason = string.Join(Environment.NewLine, ex.EnumerateNestedExceptions().Select(x => x.Message));
            throw new Exception(failReason);
        }
    }


    /// <summary>
    /// Installed as the command-line parser's message delegate. It shows the text in a monospaced,
    /// non-wrapping, read-only box inside a scroll viewer, so long help text stays readable.
    /// </summary>
    private static void ShowMessage(string message, string header, bool isError)
    {
        TextBox textControl = new()
        {
            TextWrapping = TextWrapping.NoWrap,
            Text = message,
            FontSize = 12.0, 
            FontFamily = new FontFamily("Consolas,Courier New,Monospace"), 
            FontWeight = FontWeights.Normal, 
            IsReadOnly = true,
            BorderThickness = new Thickness(0.0),
            Background = Brushes.Transparent,
        };
        
        WpfScreen wpfScreen = WpfScreen.FromMousePosition();

        // MaxHeight is three quarters of the height of the screen under the mouse pointer. On a
        // 1080-pixel-high screen that is 810, and beyond that the viewer scrolls.
        ScrollViewer scrollViewerControl = new ScrollViewer()
        {
            Content = textControl,
            MaxHeight = wpfScreen.Rect.Height * 0.75,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
        };

        MessageInlineElements messageInlineElements = new MessageInlineElements()
        {
            { "content", scrollViewerControl }
        };

        // show the message box
        MessageBoxImage image = isError ? MessageBoxImage.Error : MessageBoxImage.Information;
        // The message text is only the inline reference to the element keyed "content", which ties
        // it to the dictionary entry above. Renaming one key requires renaming the other.
        WpfMessageBox.Show(
            messageBoxText: "[inline:content]",
            caption: header,
            buttons: MessageBoxButton.OK, 
            image: image,
            inlineElements: messageInlineElements);
    }


    /// <summary>
    /// Thrown instead of returning a configuration when a help file was requested; HelpFile holds
    /// the target file.
    /// </summary>
    public class WriteHelpFileRequestException : Exception
    {
        public WriteHelpFileRequestException(FileInfo helpFile)
        {
            HelpFile = helpFile;
        }

        public FileInfo HelpFile { get; }
    }

}
