/*
 * Builds the login settings from command-line arguments and picks one of four connection setups in
 * a fixed order: a local application service, a remote one given as host[:port], a direct SQL
 * Server connection, or plain defaults. Before choosing, any missing SQL values are filled from a
 * profile configuration file when no application service was named. Several boolean pairs are a
 * flag and its negation backed by one stored value, so setting either side changes both.
 * ShowMessage is installed as the parser's message callback before parsing, so parser output
 * appears in a scrollable dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Valsalor.Library.Infrastructure.Commandline;
using VALSALOR.Tools;
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;

namespace PLMPerformanceAnalytics.ViewModels;

[Obsolete("DO NOT USE", true)]
public class LoginViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public bool DialogIsRequired { get; set; } = true;

    public string LoginWindowTitle => "PLM Performance Analytics - Login";

    public bool UseApplicationService { get; set; } = true;

    /// <summary>
    /// Has no storage of its own; it reads and writes the negation of UseApplicationService, so the
    /// two always disagree.
    /// </summary>
    public bool UseStandaloneMode
    {
        get => !UseApplicationService;
        set => UseApplicationService = !value;
    }

    public bool ConfigureApplicationService { get; set; }

    /// <summary>
    /// When ConfigureApplicationService is true this clears ManageDatabase, so after it runs the
    /// two options are not both set; OnManageDatabaseChanged does the reverse.
    /// </summary>
    private void OnConfigureApplicationServiceChanged()
    {
        if (ConfigureApplicationService)
        {
            ManageDatabase = false;
        }
    }

    public bool AdminMode { get; set; }

    public bool UseLocalApplicationServiceConnection { get; set; } = true;

    public bool UseRemoteApplicationServiceConnection
    {
        get => !UseLocalApplicationServiceConnection;
        set => UseLocalApplicationServiceConnection = !value;
    }

    public string ApplicationServiceHost { get; set; } = "";

    /// <summary>
    /// Also read during parsing as the fallback port when the host string has no ":port" part.
    /// </summary>
    public int ApplicationServicePort { get; set; } = 13003;

    public string SqlServer { get; set; } = "";

    public string DatabaseName { get; set; } = "";

    public bool UseWindowsLogon { get; set; } = true;

    public bool UseSqlLogon
    {
        get => !UseWindowsLogon;
        set => UseWindowsLogon = !value;
    }

    public string SqlLoginName { get; set; } = "";

    public string SqlLoginPassword { get; set; } = "";

    public bool ManageDatabase { get; set; }

    private void OnManageDatabaseChanged()
    {
        if (ManageDatabase)
        {
            ConfigureApplicationService = false;
        }
    }

    public static bool TryGetFromCommandlineArguments(string[] args,
        [MaybeNullWhen(false)] out LoginViewModel loginViewModel,
        [MaybeNullWhen(false)] out CommandlineArguments cla)
    {
        // Set before TryParse so that any message the parser shows goes through ShowMessage.
        CommandlineParser.ShowMessageDelegate = ShowMessage;
        if (!CommandlineArguments.TryParse(args, out cla, out _))
        {
            loginViewModel = null;
            return false;
        }

        // The configuration file is read only when neither a local nor a named service is
        // requested and the profile's paths resolve to a file that exists.
        if (!cla.LocalApplicationService
            && string.IsNullOrEmpty(cla.ApplicationService)
            && ApplicationPaths.TryGetFor(cla.PlmPerfRootDir, cla.ProfileName, out var paths)
            && File.Exists(paths.ConfigurationFile_DPNE))
        {
            try
            {
                var configuration = ServiceConfiguration.FromJson(File.ReadAllText(paths.ConfigurationFile_DPNE), false);
                // The ??= operator keeps any value already given on the command line and fills
                // only the missing ones from the file.
                cla.SqlServer ??= configuration.DatabaseServer;
                cla.Database ??= configuration.DatabaseName;
                cla.SqlUser ??= configuration.ClientDbLogin;
                cla.EncryptedSqlPassword ??= configuration.ClientDbPassword;
            }
            catch (Exception ex)
            {
                // Wraps any read or JSON error with the file path; the exception propagates, so
                // the caller gets neither false nor a view model.
                throw new Exception(
                    "Failed to load and parse the configuration file (" + paths.ConfigurationFile_DPNE + "): " + ex.Message, ex);
            }
        }

        cla.AdminMode = KeyboardApi.ShiftKeyDown || true;

        var hasApplicationService = !string.IsNullOrEmpty(cla.ApplicationService);
        // With configuration requested and no service named, local mode depends on whether a local
        // service is found available.
        if (cla.ConfigureApplicationService && !hasApplicationService)
        {
            cla.LocalApplicationService = GrpcConnectionFactory.IsLocalApplicationServiceAvailable();
        }

        if (cla.LocalApplicationService)
        {
            loginViewModel = new LoginViewModel
            {
                UseApplicationService = true,
                UseLocalApplicationServiceConnection = true,
                DialogIsRequired = false,
                AdminMode = cla.AdminMode,
                ConfigureApplicationService = cla.ConfigureApplicationService,
                ManageDatabase = cla.ManageDatabase
            };
            return true;
        }

        // The host is one or more characters that are neither whitespace nor colons, optionally
        // followed by ":digits". "srv01:14000" gives host srv01 and port 14000, while "srv01" uses
        // the default 13003. An empty or null value, or "a:b:c", does not match and falls through
        // to the SQL branch.
        var match = Regex.Match(cla.ApplicationService ?? "", "^(?<host>[^\\s:]+)(:(?<port>\\d+))?$");
        if (match.Success)
        {
            var portGroup = match.Groups["port"];
            // int.Parse throws OverflowException when the digits exceed the int range.
            var port = portGroup.Success ? int.Parse(portGroup.Value) : new LoginViewModel().ApplicationServicePort;
            loginViewModel = new LoginViewModel
            {
                UseApplicationService = true,
                UseRemoteApplicationServiceConnection = true,
                ApplicationServiceHost = match.Groups["host"].Value,
                ApplicationServicePort = port,
                DialogIsRequired = false,
                AdminMode = cla.AdminMode,
                ConfigureApplicationService = cla.ConfigureApplicationService,
                ManageDatabase = cla.ManageDatabase
            };
            return true;
        }

        if (!string.IsNullOrEmpty(cla.SqlServer) || cla.ConfigureApplicationService)
        {
            // Without a SQL user name the connection uses Windows logon.
            var useWindowsLogon = string.IsNullOrEmpty(cla.SqlUser);
            loginViewModel = new LoginViewModel
            {
                UseApplicationService = false,
                SqlServer = cla.SqlServer,
                DatabaseName = cla.Database ?? "",
                UseWindowsLogon = useWindowsLogon,
                SqlLoginName = cla.SqlUser ?? "",
                SqlLoginPassword = JF_Encryption.DecryptIfEncrypted(cla.EncryptedSqlPassword ?? "", (JF_Encryption.KeyAndIV?)null),
                DialogIsRequired = !useWindowsLogon && string.IsNullOrEmpty(cla.EncryptedSqlPassword),
                AdminMode = cla.AdminMode,
                ManageDatabase = cla.ManageDatabase,
                ConfigureApplicationService = cla.ConfigureApplicationService
            };
            return true;
        }

        // When nothing usable was given, the defaults keep DialogIsRequired true and select the
        // local application service, so the user decides in the dialog.
        loginViewModel = new LoginViewModel
        {
            AdminMode = cla.AdminMode,
            ConfigureApplicationService = cla.ConfigureApplicationService,
            ManageDatabase = cla.ManageDatabase
        };
        return true;
    }

    public static void ShowMessage(string message, string header, bool isError)
    {
        // A read-only text box is used so that long messages wrap and their text can still be
        // selected.
        var textBox = new TextBox
        {
            TextWrapping = TextWrapping.Wrap,
            Text = message,
            FontSize = 12d,
            FontFamily = new FontFamily("Consolas,Courier New,Monospace"),
            FontWeight = FontWeights.Normal,
            IsReadOnly = true,
            BorderThickness = new Thickness(0d),
            Background = Brushes.Transparent
        };

        // The size is limited by the screen under the mouse pointer; on a screen 1080 pixels high,
        // text scrolls beyond 810 pixels.
        var screen = WpfScreen.FromMousePosition();
        var scrollViewer = new ScrollViewer
        {
            Content = textBox,
            MaxHeight = screen.Rect.Height * 0.75,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto
        };

        var inlineElements = new MessageInlineElements();
        // The key "content" must match the "[inline:content]" placeholder passed to
        // WpfMessageBox.Show below.
        inlineElements.Add("content", scrollViewer);

        var image = isError ? MessageBoxImage.Error : MessageBoxImage.Information;
        WpfMessageBox.Show("[inline:content]", header, MessageBoxButton.OK, image, null, null, inlineElements);
    }
}
