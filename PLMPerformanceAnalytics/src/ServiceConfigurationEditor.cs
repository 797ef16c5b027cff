/*
 * Lets the user edit the service configuration held by ApplicationConfiguration.Instance and write
 * it back to its source, refusing when that source is command-line arguments. While an editor is
 * open, DisableAutomaticSessionInitialization is set. In the windowed path, the window's Closing
 * handler clears it again and, on Yes, saves through TrySaveConfiguration. That method dispatches
 * on ServiceConfigurationSource either to a JSON file or to a gRPC call to the service. The
 * configuration travels with the window or control in its Tag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using JFPropertyEditor.Wpf;
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;

namespace PLMPerformanceAnalytics;

public static class ServiceConfigurationEditor
{
    public static bool EditConfiguration()
    {
        if (!TryGetCurrentApplicationConfiguration(out var applicationConfiguration, true))
            return false;

        applicationConfiguration.DisableAutomaticSessionInitialization = true;

        // Setup receives the editor window, and the Tag set there is how the static
        // SetupWindowOnClosing handler finds the configuration again.
        PropertyEditor.Show(applicationConfiguration.ServiceConfiguration, null, Setup,
            300);

        return true;

        void Setup(Window window)
        {
            window.MinWidth =  1000;
            window.Closing += SetupWindowOnClosing;
            window.Tag     =  applicationConfiguration;
        }
    }

    /// <summary>
    /// Unlike EditConfiguration, a refusal from GetCurrentApplicationConfiguration is not caught
    /// here and reaches the caller as an exception. Nothing here clears
    /// DisableAutomaticSessionInitialization again; the caller gets the configuration back for
    /// saving and resetting.
    /// </summary>
    public static (Control editorControl, ApplicationConfiguration applicationConfiguration) GetEditorControl()
    {
        var cfg = GetCurrentApplicationConfiguration();
        cfg.DisableAutomaticSessionInitialization = true;
        var editor = PropertyEditor.GetEditorControl(cfg.ServiceConfiguration, 300);
        editor.Tag = cfg;

        return (editor, cfg);
    }

    /// <summary>
    /// Turns the command-line refusal into a false result after a warning box, instead of an
    /// exception.
    /// </summary>
    private static bool TryGetCurrentApplicationConfiguration(
        [System.Diagnostics.CodeAnalysis.MaybeNullWhen(false)]
        out ApplicationConfiguration applicationConfiguration, bool showMessageOnError = false)
    {
        try
        {
            applicationConfiguration = GetCurrentApplicationConfiguration();
            return true;
        }
        catch (Exception e)
        {
            WpfMessageBox.Show(e.Message, "Edit service configuration", MessageBoxButton.OK, MessageBoxImage.Warning);
            applicationConfiguration = null;
            return false;
        }
    }

    private static ApplicationConfiguration GetCurrentApplicationConfiguration()
    {
        var applicationConfiguration = ApplicationConfiguration.Instance;
        // Configuration supplied on the command line can be neither edited nor written back, so it
        // is refused before any editor opens.
        if (applicationConfiguration.ServiceConfigurationSource is ServiceConfigurationSource.CommandlineArguments)
            throw new Exception("Cannot edit service configuration when config was provided using local command line arguments.");

        return applicationConfiguration;
    }

    private static void SetupWindowOnClosing(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        const string  messageBoxText = "Do you want to save the settings to the application service?";
        const string  caption        = "Save settings";
        var           window         = (Window)sender!;
        MessageBoxResult messageBoxResult = MessageBox.Show(window,
            messageBoxText, caption, MessageBoxButton.YesNoCancel);

        // Cancel keeps the window open and leaves the session flag set. No closes the window
        // without saving. Yes saves, and the window stays open only if saving fails.
        if (messageBoxResult == MessageBoxResult.Cancel)
        {
            e.Cancel = true;
            return;
        }

        var applicationConfiguration = (ApplicationConfiguration)window.Tag!;
        // Cleared before the save, so it is reset for both No and Yes, even when a failed save
        // keeps the window open.
        applicationConfiguration.DisableAutomaticSessionInitialization = false;

        if (messageBoxResult != MessageBoxResult.Yes)
            return;

        e.Cancel = !TrySaveConfiguration(applicationConfiguration);
    }

    /// <summary>
    /// Writes a configured <see cref="ServiceConfiguration"/> back to the service.
    /// </summary>
    public static bool TrySaveConfiguration(ApplicationConfiguration applicationConfiguration)
    {
        switch (applicationConfiguration.ServiceConfigurationSource)
        {
            case ServiceConfigurationSource.CommandlineArguments:
                WpfMessageBox.Show(
                    "Cannot save service configuration when config was provided using local command line arguments.",
                    "Edit service configuration", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            case ServiceConfigurationSource.ConfigFile:
                return TrySaveConfigToFile(applicationConfiguration);
            case ServiceConfigurationSource.ApplicationService:
                return TrySaveConfigToService(applicationConfiguration);
            default:
                // Thrown for any source value other than the three handled cases.
                throw new ArgumentOutOfRangeException();
        }
    }

    private static bool TrySaveConfigToFile(ApplicationConfiguration applicationConfiguration)
    {
        // Serialised before the try block, so an exception from ToJson is not caught here and
        // propagates to the caller.
        var fileContent = applicationConfiguration.ServiceConfiguration.ToJson();
        var filePath    = applicationConfiguration.ServiceConfigurationFilePath;

        try
        {
            if (string.IsNullOrEmpty(filePath))
                throw new Exception("No configuration file path available.");

            File.WriteAllText(filePath, fileContent);
            return true;
        }
        catch (Exception e)
        {
            WpfMessageBox.Show(e.Message, "Failed to save the configuration", MessageBoxButton.OK,
                MessageBoxImage.Warning, null, e);

            return false;
        }
    }

    private static bool TrySaveConfigToService(ApplicationConfiguration applicationConfiguration)
    {
        var configurationJson = applicationConfiguration.ServiceConfiguration.ToJson();

        var request = new Rpc.ServerConfigurationService.SerializedConfiguration
        {
            ServiceConfigurationJson = configurationJson
        };

        try
        {
            using var channel = GrpcConnectionFactory.CreateGrpcChannel(applicationConfiguration);
            var       client  = new Rpc.ServerConfigurationService.ServerConfiguration.ServerConfigurationClient(channel);
            // The blocking call waits for the reply and then discards it, so success means only
            // that no exception was thrown; the channel is disposed when the try block ends.
            _ = client.UpdateConfiguration(request);
            return true;
        }
        catch (Exception e)
        {
            WpfMessageBox.Show(e.Message, "Failed to save the configuration", MessageBoxButton.OK,
                MessageBoxImage.Warning, null, e);
            return false;
        }
    }
}
