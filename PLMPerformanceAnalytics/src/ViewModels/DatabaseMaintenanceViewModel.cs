/*
 * Drives one maintenance run per trigger. The constructor routes the driver's messages and
 * progress into the InfoSys panel, which stays null until SetInfoSysControl supplies one, so
 * anything reported before that is dropped. A new panel and each later login change both go
 * through RunAndReportAsync, which refreshes the status, prints it and then takes at most one
 * maintenance action. After Dispose, output and login-triggered runs stop until a panel is set
 * again.
 */
using System.Windows;
using Valsalor.InfoSys;
using VALSALOR.Tools;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Views;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Database maintenance on the data layer's <see cref="DatabaseMaintenance"/> driver: once the view hands over
/// its InfoSys panel, the server and database state is read and printed; a missing database is created and an
/// empty or outdated one gets its schema created or updated, each after the user agreed.
/// </summary>
public class DatabaseMaintenanceViewModel : ViewModelBase, IDisposable
{
    private IInfoSys? infoSys;

    public DatabaseMaintenanceViewModel(DatabaseConnectionOptions connectionOptions)
    {
        // Progress becomes a percentage. For example, value 3 of maxValue 12 gives 25. A maxValue
        // of zero or less passes null instead of dividing by it.
        var notifyHandlers = new DatabaseMaintenanceNotifyHandlers
        {
            MessageHandler = (message, _, isLineContinuation) => infoSys?.Print(message, !isLineContinuation),
            ProgressValueHandler = (value, maxValue) => infoSys?.Ex.SetProgress(maxValue > 0 ? (int)(100 * value / maxValue) : null),
        };
        Maintenance = new DatabaseMaintenance(connectionOptions, notifyHandlers);
        // A login entered in the view (user id, password; none = Windows authentication) runs the checks again.
        connectionOptions.PropertyChanged += async (_, e) =>
        {
            // The AuthenticationMethod assignment below has another property name, so it never
            // starts a run through this handler.
            if (infoSys is null || e.PropertyName is not (nameof(DatabaseConnectionOptions.UserId) or nameof(DatabaseConnectionOptions.Password)))
                return;
            connectionOptions.AuthenticationMethod = string.IsNullOrEmpty(connectionOptions.UserId)
                ? DatabaseAuthenticationMethod.WindowsAuthentication
                : DatabaseAuthenticationMethod.SqlServerAuthentication;
            // The lambda is async void. RunAndReportAsync catches every exception, so none escapes
            // into the event raiser.
            await RunAndReportAsync();
        };
    }

    private DatabaseMaintenance Maintenance { get; }

    private DatabaseMaintenanceStatus Status => Maintenance.Status;

    public DatabaseConnectionOptions ConnectionOptions => Maintenance.ConnectionOptions;

    /// <summary>
    /// The maintenance view for <paramref name="connectionOptions"/>; without options those of the current
    /// session, else the client database of the application configuration.
    /// </summary>
    public static FrameworkElement CreateDefaultView(out DatabaseMaintenanceViewModel viewModel, DatabaseConnectionOptions? connectionOptions)
    {
        connectionOptions ??= Session.StaticConnectionOptions?.Clone()
                              ?? ApplicationConfiguration.Instance.ServiceConfiguration.ToClientDatabaseConnectionOptions();
        viewModel = new DatabaseMaintenanceViewModel(connectionOptions);
        return new DatabaseMaintenanceView(viewModel);
    }

    public static Window CreateWindow(out DatabaseMaintenanceViewModel viewModel)
    {
        var view = CreateDefaultView(out viewModel, null);
        var window = new Window
        {
            Title = "Database Maintenance",
            Content = view,
            Width = 900,
            Height = 600,
        };
        // An out parameter can't be captured by a lambda, hence the local copy. Closing the window
        // disposes the view model and thus its panel wrapper.
        var windowViewModel = viewModel;
        window.Closed += (_, _) => windowViewModel.Dispose();
        return window;
    }

    /// <summary>
    /// Replacing the panel disposes the previous wrapper first, and each new panel starts a fresh
    /// run.
    /// </summary>
    public async void SetInfoSysControl(InfoSys_uc infoSysControl)
    {
        infoSys?.Dispose();
        infoSys = new InfoSysViewModel(infoSysControl, 500);
        await RunAndReportAsync();
    }

    /// <summary>
    /// Any failure of the run, the status refresh included, is printed to the panel. Without a
    /// panel it is swallowed.
    /// </summary>
    private async Task RunAndReportAsync()
    {
        try
        {
            await RunAsync();
        }
        catch (Exception ex)
        {
            infoSys?.PrintEx(ex, "Database maintenance failed.", JF_ErrHandler_cls.Appl_ErrMsg_Enum.AllTypes);
        }
    }

    /// <summary>
    /// The branches are exclusive and checked in this order. A foreign database is therefore never
    /// offered a schema change, even if it also needs an update.
    /// </summary>
    private async Task RunAsync()
    {
        await Maintenance.RefreshStatusAsync();
        PrintStatus();
        if (!Status.ServerConnectionTestOk)
            return;

        if (!Status.DatabaseExists)
        {
            // Answering No leaves the database as it is, with no further message.
            if (Ask($"The database {ConnectionOptions.DatabaseName} does not exist on {ConnectionOptions.DatabaseServer}.\r\nDo you want to create it?"))
                await Maintenance.CreateDatabaseAsync();
        }
        else if (Status.IsForeignDatabase)
        {
            infoSys?.Print($"The database {ConnectionOptions.DatabaseName} holds objects of another application; it is left untouched.");
        }
        else if (Status.IsEmptyDatabase || Status.RequiresSchemaUpdate)
        {
            if (Ask($"The database {ConnectionOptions.DatabaseName} requires a schema {(Status.IsEmptyDatabase ? "creation" : "update")}.\r\nDo you want to run it now?"))
                await Maintenance.CreateOrUpdateSchemaAsync();
        }
        else
        {
            infoSys?.Print($"The database {ConnectionOptions.DatabaseName} is up to date.");
        }
    }

    private void PrintStatus()
    {
        if (infoSys is null) return;
        infoSys.Print($"Server: {Status.Servername} {Status.ServerVersion}");
        if (!Status.ServerConnectionTestOk)
        {
            infoSys.Print($"Connection failed: {Status.ServerConnectionFailureReason}");
            return;
        }
        // For example, an existing database without a version prints "(version none)" and a
        // missing one prints "(missing)".
        infoSys.Print($"Database: {ConnectionOptions.DatabaseName} ({(Status.DatabaseExists ? $"version {Status.PpaDatabaseVersion?.ToString() ?? "none"}" : "missing")})");
        if (!string.IsNullOrEmpty(Status.DatabaseQueryFailureReason))
            infoSys.Print($"Query failed: {Status.DatabaseQueryFailureReason}");
    }

    /// <summary>
    /// Only Yes counts as consent; any other result gives false.
    /// </summary>
    private static bool Ask(string question)
        => WpfMessageBox.Show(question, "Database Maintenance", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public void Dispose()
    {
        // Clearing the field makes the notify handlers and the login handler do nothing
        // afterwards, and a second Dispose does nothing.
        infoSys?.Dispose();
        infoSys = null;
    }
}
