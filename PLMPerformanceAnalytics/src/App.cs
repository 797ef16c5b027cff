using System;
using System.Windows;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics;

/// <summary>
/// The client's start: the configuration from the command line, the paths and the database session for it,
/// then the first window the options ask for.
/// </summary>
public class App : Application
{
    private const string Caption = Model.Constants.ApplicationDisplayName;

    [STAThread]
    public static int Main(string[] args)
    {
        // Created first: the message boxes shown while starting need the application. Until the first window
        // runs, closing a message box must not end it.
        var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };

        ApplicationConfiguration cfg;
        CommandlineArguments cla;
        try
        {
            cfg = ApplicationConfigurationSource.GetFromCommandlineArguments(args, out cla);
        }
        catch (ApplicationConfigurationSource.WriteHelpFileRequestException helpRequest)
        {
            CommandlineArguments.WriteHelpToFile(helpRequest.HelpFile.FullName);
            return 0;
        }
        catch (OperationCanceledException)
        {
            // The user declined to create the profile; nothing to report.
            return 1;
        }
        catch (Exception ex)
        {
            WpfMessageBox.Show(ex, Caption);
            return 1;
        }

        ApplicationConfiguration.Instance = cfg;

        Window? window;
        try
        {
            // The service knows its own paths; a settings file or database arguments use the local root and profile.
            if (cfg.ServiceConfigurationSource == ServiceConfigurationSource.ApplicationService)
                ApplicationPaths.InitializeForServiceMode();
            else if (cla.PlmPerfRootDir is not null && cla.ProfileName is not null)
                ApplicationPaths.InitializeForLocalMode(cla.PlmPerfRootDir, cla.ProfileName);

            window = CreateFirstWindow(cfg, cla);
        }
        catch (Exception ex)
        {
            WpfMessageBox.Show(ex, Caption);
            return 1;
        }

        // The user declined the database maintenance.
        if (window is null)
            return 1;

        app.MainWindow = window;
        app.ShutdownMode = ShutdownMode.OnMainWindowClose;
        return app.Run(window);
    }

    private static Window? CreateFirstWindow(ApplicationConfiguration cfg, CommandlineArguments cla)
    {
        try
        {
            cfg.InitializeSession();
        }
        catch (DatabaseSchemaVersionException ex)
        {
            // The session already points at this database, so its maintenance can update the schema.
            if (!cla.ManageDatabase && WpfMessageBox.Show(ex.Message + "\nDo you want to open the database maintenance?",
                    Caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes) != MessageBoxResult.Yes)
                return null;
            return DatabaseMaintenanceViewModel.CreateWindow(out _);
        }

        if (cla.Setup || cla.ConfigureApplicationService)
            return new Views.SetupWindow();
        if (cla.ManageDatabase)
            return DatabaseMaintenanceViewModel.CreateWindow(out _);
        if (cla.ShowApplicationServiceConsole)
            return new MainWindow();
        return new Views.MainViewWindow();
    }
}
