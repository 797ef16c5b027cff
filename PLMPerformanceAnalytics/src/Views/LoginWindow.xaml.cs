/*
 * Code-behind for a login dialog bound to a LoginViewModel. The constructor binds the view model,
 * loads the stored password into the password box and focuses the first empty required field. A
 * change handler copies each password edit back to the view model. The login button builds an
 * application configuration and tests the database connection, and the dialog closes with a true
 * result on success or when the application service is being configured. The save button writes
 * the view model as JSON to a file the user chooses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;

using VALSALOR.Tools;

using Valsalor.Library.Extensions.Core;

using Microsoft.Win32;

namespace PLMPerformanceAnalytics.Views;

/// <summary>
/// Interaction logic for LoginWindow.xaml
/// </summary>
[Obsolete("DO NOT USE", true)]
public partial class LoginWindow
{
    private readonly LoginViewModel loginViewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="LoginWindow"/> class.
    /// </summary>
    public LoginWindow(LoginViewModel loginViewModel)
    {
        this.InitializeComponent();

        this.loginViewModel = loginViewModel;

        this.DataContext = loginViewModel;

        // The stored password goes through JF_Encryption.DecryptIfEncrypted and is then set in
        // code, because PasswordBox.Password cannot be data-bound.
        SqlLoginPasswordBox.Password = JF_Encryption.DecryptIfEncrypted(loginViewModel.SqlLoginPassword);

        // Focus is set after InitializeComponent, since the named text boxes are only assigned
        // once the XAML is loaded.
        this.SetInitialFocus();
    } // LoginWindow(LoginViewModel)

    private void SaveAsButton_OnClick(object sender, RoutedEventArgs e)
    {
        SaveFileDialog saveFileDialog = new ()
        {
            Title = "Save login arguments",
            CreatePrompt = false,
            OverwritePrompt = true,
            Filter = $"PPA Login files (*.login)|*.login",
            DefaultExt = ".login",
            InitialDirectory = "",
        };

        // A cancelled dialog returns false or null, and GetValueOrDefault treats null as false, so
        // nothing is written.
        if (!saveFileDialog.ShowDialog(this).GetValueOrDefault())
            return;

        // DialogIsRequired is cleared on the view model itself before serializing, so the saved
        // JSON carries false and the flag also stays false afterwards.
        loginViewModel.DialogIsRequired = false;
        var json = loginViewModel.SerializeToJsonString();

        System.IO.File.WriteAllText
        (
            saveFileDialog.FileName
            , json
        );
    } // SaveAsButton_OnClick(object, RoutedEventArgs)

    private void LoginButton_OnClick(object sender, RoutedEventArgs e)
    {
        var previousCursor = Cursor;

        // When both the application service and its configuration are selected, the dialog closes
        // with a true result without building a configuration or testing any connection.
        if (loginViewModel?.UseApplicationService is true and var useLoginViewModelAppService
            && loginViewModel?.ConfigureApplicationService is true and var doNotTestApplicationService)
        {
            // Allows for no testing of connections when configuring like ease settings...
            DialogResult = true;

            return;
        }

        try
        {
            // The finally block restores the cursor on every exit path. The earlier restores
            // before each message box let the warning appear with the normal cursor.
            Cursor = Cursors.Wait;

            if (!ApplicationConfiguration.TryGetFromLoginViewModel(loginViewModel, out var applicationConfiguration, out var messageBox, out var exception))
            {
                Cursor = previousCursor;

                WpfMessageBox.Show(messageBox, "Failed to generate application configuration", MessageBoxButton.OK, MessageBoxImage.Warning, null, exception);

                return;
            }

            // Database management opens the maintenance window modally and returns without setting
            // DialogResult, so the login dialog stays open afterwards.
            if (loginViewModel.ManageDatabase)
            {
                var databaseMaintenanceView = DatabaseMaintenanceViewModel.CreateWindow(out _);

                databaseMaintenanceView.ShowDialog();

                return;
            }

            // The context comes from the configuration's client database connection options and is
            // disposed by the using block. DialogResult becomes true only if TryDatabaseConnection
            // succeeds; otherwise its message is shown.
            using (var context = Session.GetContext(applicationConfiguration.ServiceConfiguration.ToClientDatabaseConnectionOptions()))
            {
                if (!context.TryDatabaseConnection(out var message))
                {
                    Cursor = previousCursor;

                    WpfMessageBox.Show(message, "Database connection failed", MessageBoxButton.OK, MessageBoxImage.Warning);

                    return;
                }

                DialogResult = true;
            }
        }
        finally
        {
            Cursor = previousCursor;
        }
    }

    private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        // The view model is read from DataContext rather than the field, so nothing is copied
        // while DataContext is not a LoginViewModel.
        if (DataContext is LoginViewModel loginViewModel)
            loginViewModel.SqlLoginPassword = SqlLoginPasswordBox.Password;
    } // PasswordBox_OnPasswordChanged

    /// <summary>
    /// Focuses the first empty required field for the chosen mode. For example, in standalone mode
    /// with server and database filled and SQL logon on but no login name, SqlLoginNameTextBox gets
    /// focus. When every checked field is filled, nothing is focused.
    /// </summary>
    private void SetInitialFocus()
    {
        // Remote mode is checked first, so it wins when both mode flags are set, and only the host
        // box is considered there.
        if (loginViewModel.UseRemoteApplicationServiceConnection)
        {
            if (string.IsNullOrEmpty(loginViewModel.ApplicationServiceHost))
                ApplicationServiceHostTextBox.Focus();

            return;
        }

        if (loginViewModel.UseStandaloneMode)
        {
            if (string.IsNullOrEmpty(loginViewModel.SqlServer))
            {
                SqlServerTextBox.Focus();

                return;
            }

            if (string.IsNullOrEmpty(loginViewModel.DatabaseName))
            {
                DatabaseNameTextBox.Focus();

                return;
            }

            if (loginViewModel.UseSqlLogon)
            {
                if (string.IsNullOrEmpty(loginViewModel.SqlLoginName))
                {
                    SqlLoginNameTextBox.Focus();

                    return;
                }

                if (string.IsNullOrEmpty(loginViewModel.SqlLoginPassword))
                    SqlLoginPasswordBox.Focus();
            }
        }
    } // SetInitialFocus()
}
