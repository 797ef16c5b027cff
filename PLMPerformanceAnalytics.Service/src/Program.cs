/*
 * Starts the analytics back end as a web host that serves gRPC services. Main parses the command
 * line, can run a start command, checks the root directory, and then sets up paths from the
 * arguments and later from the merged configuration. These steps run in a fixed order:
 * ApplicationPaths.Initialize must come before ApplicationPaths.Current is read, and both JSON
 * files are added before paths are read from configuration. The builder then gets a named pipe
 * endpoint on Windows, Windows service hosting, scoped data components, a hosted job service, gRPC
 * and logging. After Build it opens the database session, maps the RPC services and runs until
 * shutdown, then flushes NLog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Transport.NamedPipes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog.Web;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using Context = PLMPerformanceAnalytics.Data.Context;


namespace PLMPerformanceAnalytics.Service;

internal class Program
{
    /// <summary>
    /// Holds the console title until Main replaces it with the profile name from the arguments and
    /// the executing assembly's version.
    /// </summary>
    public static string ApplicationNameAndVersion { get; private set; } = "PLMPerfV4 Service";


    private static async Task Main(string[] args)
    {
            
        await Console.Out.WriteLineAsync($"Starting service.");

        await Console.Out.WriteAsync("Parsing Arguments: "); await Console.Out.WriteLineAsync(Environment.CommandLine);

        // A parse failure goes to stderr when a user runs the program interactively, and to the
        // Windows Application event log otherwise, where there may be no console to read.
        if (!CommandlineArguments.TryParse(args, out CommandlineArguments arguments, out string parseErrors))
        {
            string message = $"Invalid commandline arguments: {parseErrors}";
            if(Environment.UserInteractive)
                await Console.Error.WriteLineAsync(message);
            else
            {
                using var eventLog = new EventLog("Application");
                eventLog.Source = ApplicationPaths.GetApplicationName();
                eventLog.WriteEntry(message, EventLogEntryType.Error);
            }
            // Ends the process with exit code 1, so the caller or service manager sees the
            // failure.
            Environment.Exit(1);
            return;
        }

        // Help mode returns before the root directory check and before any host setup, so it works
        // even without a configured root directory.
        if (arguments.WriteHelpFile != null)
        {
            CommandlineArguments.WriteHelpToFile(arguments.WriteHelpFile.FullName);
            return;
        }

        // This runs before the root directory check, so the command still runs when startup then
        // fails. TryExecuteCommandOnStart only logs its errors.
        if (!string.IsNullOrEmpty(arguments.ExecuteOnStart))
            await TryExecuteCommandOnStart(arguments.ExecuteOnStart, arguments.ExecuteOnStartArguments);

        // A missing root directory throws out of Main, unlike bad arguments, which exit with code
        // 1.
        if (!arguments.PlmPerfRootDirExists())
        {
            string rootDirProblem = arguments.PlmPerfRootDir != null ? $"not found at \"{arguments.PlmPerfRootDir.FullName}\"" : "was not specified";
            throw new Exception($"Cannot start application. PLMPerf_Root_DP {rootDirProblem}.\nSet environment variable %PLMPerf_Root_DP% or specify path using --PLMPerf_Root_DP argument.");
        }

        var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        ApplicationNameAndVersion = $"PLMPerfV4 Service [{arguments.ProfileName}] v{version}";
        ConsoleHelper.SetConsoleTitle(ApplicationNameAndVersion);

        await Console.Out.WriteAsync("Initializing paths... ");
        ApplicationPaths.Initialize(arguments);
            
        await Console.Out.WriteAsync("code pages... ");
        // Makes the legacy code page encodings available, which .NET does not provide by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        await Console.Out.WriteAsync("app builder... ");
        var builder = WebApplication.CreateBuilder(args);

        await Console.Out.WriteAsync("config file... ");

        await Console.Out.WriteLineAsync();
        await Console.Out.WriteLineAsync("If the service stopps here, set the environment variable \"DOTNET_USE_POLLING_FILE_WATCHER\" to value 1");
        await Console.Out.WriteLineAsync("Example: set DOTNET_USE_POLLING_FILE_WATCHER=1");
        await Console.Out.WriteLineAsync();
        await Console.Out.WriteLineAsync($"Using service config file: {ApplicationPaths.Current.ConfigurationFile}");
        string configPath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        if (File.Exists(configPath))
            await Console.Out.WriteLineAsync($"Using application config:  {configPath}");
        else
            await Console.Error.WriteLineAsync($"Missing application config file:  {configPath}");

        // Later sources override earlier ones, so keys in the profile's service config file
        // replace those from appsettings.json. The appsettings file is required, and a missing one
        // throws when it is loaded. The service file may be absent.
        builder.Configuration
            .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
            .AddJsonFile(ApplicationPaths.Current.ConfigurationFile, optional: true, reloadOnChange: true);

        await Console.Out.WriteAsync("paths from config... ");
        // Runs after both JSON files are added, so it sees the merged values.
        ApplicationPaths.Current.InitializeFromConfiguration(builder.Configuration);

        await Console.Out.WriteAsync("web server... ");
        // The named pipe runs on Windows only; the TCP endpoint of appsettings.json (Kestrel:Endpoints) serves on every platform.
        if (OperatingSystem.IsWindows())
        builder.WebHost.UseNamedPipes(pipeOptions =>
        {
            // Lets accounts other than the service account open the pipe. Access is instead
            // limited by the PipeSecurity built below.
            pipeOptions.CurrentUserOnly = false;

            // Create a new access control list (ACL) that grants the necessary permissions for the named pipe.

            PipeSecurity pipeSecurity = new PipeSecurity();

            // The pipe serves local clients only: connections made over the network are denied
            pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Deny));

            // Each Allow rule has its own try, so a rule that cannot be added leaves only that
            // group without access and the rest of the list intact. The Deny rule above stays in
            // effect because Windows evaluates deny entries before allow entries in canonical
            // order, which also covers authenticated network users.
            try
            {
                pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
                    PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                    PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow));
            }
            catch
            {
            }

            try
            {
                pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                    PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                    PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow));
            }
            catch
            {
            }

            try
            {
                pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                    PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow));
            }
            catch
            {
            }

            try
            {
                pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                    PipeAccessRights.ReadWrite | PipeAccessRights.CreateNewInstance | PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
                    PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes | PipeAccessRights.ReadPermissions, AccessControlType.Allow));
            }
            catch
            {
            }

            // Kestrel applies this ACL to the pipe instances it creates.
            pipeOptions.PipeSecurity = pipeSecurity;
        });

        if (OperatingSystem.IsWindows())
        builder.WebHost.ConfigureKestrel((context, serverOptions) =>
        {
            // gRPC requires HTTP/2, so the pipe endpoint accepts only that protocol.
            serverOptions.ListenNamedPipe(PLMPerformanceAnalytics.Model.Constants.GrpcNamedPipesChannelName, options => options.Protocols = HttpProtocols.Http2);
        });

        await Console.Out.WriteAsync("windows service... ");
        // Has no effect when the process is not started by the Windows service manager, so console
        // runs work the same way.
        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "PLMPerformanceAnalytics.Service";
        });

        // Set before Build and before the database session starts, so repositories created from
        // then on see caching and singleton entities turned off.
        Repository.AllowCachingAndSingletonEntities = false;

        await Console.Out.WriteAsync("components... ");
        // Scoped, so each request scope, including each gRPC call, asks Session.GetContext for its
        // context. The factory ignores the service provider.
        builder.Services.AddScoped<IContext, Context>((sp) => Session.GetContext());
        builder.Services.AddScoped<IServerProvidedResources, ServerProvidedResources>();

        // Singleton: the factory runs once, on first resolution, and the same instance is reused
        // afterwards.
        builder.Services.AddSingleton<IInfoSys, VirtualInfoSys>((sp) => InfoSysHandler.GetInfoSys());

        await Console.Out.WriteAsync("job service... ");
        // Starts together with the host when RunAsync is called.
        builder.Services.AddHostedService<JobServerService>();
            
        await Console.Out.WriteAsync("rpc service... ");
        builder.Services.AddGrpc();

        await Console.Out.WriteAsync("logging... ");
        builder.Services.AddLogging(loggingBuilder =>
        {
            // Removes the default providers, so console output uses only the custom formatter.
            // UseNLog then adds NLog as a further provider.
            loggingBuilder.ClearProviders();
            loggingBuilder.AddConsole((options) =>
                {
                    options.FormatterName = CustomConsoleFormatter.FormatterName;
                })
                .AddConsoleFormatter<CustomConsoleFormatter, Microsoft.Extensions.Logging.Console.ConsoleFormatterOptions>();
        });
        builder.Host.UseNLog();

        await Console.Out.WriteLineAsync();

        await Console.Out.WriteAsync("Application building... ");
        var app = builder.Build();

        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        // Goes through every LogLevel value in order from Trace to Critical, then None, which no
        // logger writes. Levels below the configured minimum are filtered out, so the output shows
        // which levels are enabled.
        foreach (LogLevel logLevel in Enum.GetValues<LogLevel>())
        {
            string label = $"{logLevel}".ToUpper();
            logger.Log(logLevel, $"{label} - test with all available log levels from Trace to Critical");
        }
        logger.LogInformation("Logging initialized.");
        logger.LogInformation("Using PLMPerf_Root_DP: {PlmPerfRootDirectoryPath}", ApplicationPaths.Current.PLMPerf_Root_DP);

        await Console.Out.WriteAsync("database connection... ");
        // Needs the built app and runs before the services are mapped and started, so the data
        // session exists before any gRPC call is accepted.
        DataSessionInitializer.Run(app);

        await Console.Out.WriteAsync("RPC setup... ");
        app.MapGrpcService<ServerConfigurationService>();
        app.MapGrpcService<ServerStatusService>();
        app.MapGrpcService<JobLogsService>();
        // A plain GET on the root path returns a text notice to clients that are not gRPC clients,
        // such as a browser.
        app.MapGet("/", () => "This is the PLMPerformanceAnalytics server using gRPC protocol. Communication with gRPC endpoints must be made through a gRPC client. To learn how to create a client, visit: https://go.microsoft.com/fwlink/?linkid=2086909");

        await Console.Out.WriteLineAsync();
        
        // The exception is held until NLog.LogManager.Shutdown has flushed the logs.
        // ExceptionDispatchInfo then rethrows it with its original stack trace.
        Exception? exception = null;
        try
        {
            await Console.Out.WriteLineAsync("Running the application.");
            await app.RunAsync();
        }
        catch (Exception e)
        {
            exception = e;
        }

        await Console.Out.WriteLineAsync("The application is shutting down.");
        NLog.LogManager.Shutdown();

        if (exception != null) 
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
    }
        
    /// <summary>
    /// Catches every exception from the start command and prints only its message, so a failing
    /// command never stops service startup.
    /// </summary>
    private static async Task TryExecuteCommandOnStart(string executeOnStart, string? executeOnStartArguments)
    {
        try
        {
            await ExecuteCommandOnStart(executeOnStart, executeOnStartArguments);
        }
        catch (Exception ex)
        {
            await Console.Out.WriteLineAsync("ExecuteOnStart failed: " + ex.Message);
        }
    }

    private static async Task ExecuteCommandOnStart(string executeOnStart, string? executeOnStartArguments)
    {
        // A path that does not exist is only reported, and startup continues.
        if (File.Exists(executeOnStart))
        {
            ProcessStartInfo psi = new ProcessStartInfo(executeOnStart)
            {
                Arguments = executeOnStartArguments ?? "",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            await Console.Out.WriteLineAsync($"{nameof(CommandlineArguments.ExecuteOnStart)}: {executeOnStart} {executeOnStartArguments}");
            var process = Process.Start(psi);
            if (process != null)
            {
                await Console.Out.WriteAsync($"Waiting for process id {process.Id} exit (max. 60 seconds)... ");
                // WaitForExit blocks the thread for up to 60 seconds and returns false on timeout.
                // Kill then ends only that process, not any child processes it started.
                if (process.WaitForExit(TimeSpan.FromSeconds(60)))
                {
                    await Console.Out.WriteLineAsync($"Process exited with exit code {process.ExitCode}.");
                }
                else
                {
                    await Console.Out.WriteLineAsync("Timeout. Killing process.");
                    process.Kill();
                }
            }
            else
                await Console.Out.WriteLineAsync("Process failed to start.");
        }
        else
        {
            await Console.Out.WriteLineAsync("ExecuteOnStart file not found: " + executeOnStart);
        }
    }
}
