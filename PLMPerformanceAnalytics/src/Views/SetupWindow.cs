/*
 * Builds the setup window from three parts: a service configuration editor chosen by the
 * configuration source, a database maintenance view built from that configuration, and a server
 * status view model. A failure in either of the first two is caught and shown as exception text in
 * that part's place. The window serves as its own DataContext, so bindings read the properties
 * below.
 */
using Selnerix.TouchControls;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;


namespace PLMPerformanceAnalytics.Views {

  public partial class SetupWindow {

    public SetupWindow() {
      InitializeComponent();


      try {
        switch (ApplicationConfiguration.Instance.ServiceConfigurationSource) {
          case ServiceConfigurationSource.ConfigFile:
          // File and application-service sources share one editor, while any other source,
          // including command-line arguments, gets the explanatory message.
          case ServiceConfigurationSource.ApplicationService: {
            (Control serviceSetupControl, ApplicationConfiguration appCfg) = ServiceConfigurationEditor.GetEditorControl();
            ServiceSetupControl = serviceSetupControl;
            ApplicationConfiguration = appCfg;
            ServiceConfigurationContentControl.Content = ServiceSetupControl;
            break;
          }
          default: {
            string message = $"You cannot edit the service configuration because no configuration source is available.\r\n"
                             + "This is only possible when either a configuration file is specified, or when a connection to an application service is available.";
            TextBlock textBlock = new TextBlock { Text = message, FontWeight = FontWeights.Bold, };
            ServiceConfigurationContentControl.Content = textBlock;
            break;
          }
        }
      }
      catch (Exception ex) {
        // After a failure here, ServiceSetupControl and ApplicationConfiguration stay null, which
        // the code below accounts for.
        TextBlock textBlock = new TextBlock { Text = ex.ToString(), };
        ServiceConfigurationContentControl.Content = textBlock;
      }


      try {
        // Without a loaded configuration, default connection options are used instead.
        DatabaseConnectionOptions databaseConnectionOptions = ApplicationConfiguration?.ServiceConfiguration.ToClientDatabaseConnectionOptions()
                                                              ?? new DatabaseConnectionOptions();
        FrameworkElement databaseMaintenanceView = DatabaseMaintenanceViewModel.CreateDefaultView(out _, databaseConnectionOptions);
        DatabaseMaintenanceControl.Content = databaseMaintenanceView;
      }
      catch (Exception ex) {
        TextBlock textBlock = new TextBlock { Text = ex.ToString(), };
        DatabaseMaintenanceControl.Content = textBlock;
      }


      ServerStatusViewModel = new ServerStatusViewModel();

      // Set last, once every get-only property has its final value.
      DataContext = this;
    }


    private Control ServiceSetupControl { get; }


    private ApplicationConfiguration ApplicationConfiguration { get; }


    /// <summary>
    /// A null configuration is matched by the discard case, so it yields "Unknown source" rather
    /// than null.
    /// </summary>
    public string? ApplicationConfigurationSource
      => ApplicationConfiguration?.ServiceConfigurationSource switch {
        ServiceConfigurationSource.ConfigFile => "File",
        ServiceConfigurationSource.ApplicationService => "Application service",
        ServiceConfigurationSource.CommandlineArguments => "Local application commandline parameters",
        _ => "Unknown source",
      };


    /// <summary>
    /// Gives the file path, or "n/a" when there is none, for a file source and the host for an
    /// application service. It is null for every other source.
    /// </summary>
    public string? ApplicationConfigurationSourceDetails {
      get {
        return ApplicationConfiguration?.ServiceConfigurationSource switch {
          ServiceConfigurationSource.ConfigFile => ApplicationConfiguration.ServiceConfigurationFilePath ?? "n/a",
          ServiceConfigurationSource.ApplicationService => ApplicationConfiguration.ServiceConfiguration.ApplicationServiceHost,
          _ => null,
        };
      }
    }


    private void ServiceConfigurationSave(object sender, RoutedEventArgs e) {
      // Saving is skipped when no configuration could be loaded.
      if (ApplicationConfiguration == null) return;
      // Only a successful save shows a message, which combines the source name and its details.
      bool result = ServiceConfigurationEditor.TrySaveConfiguration(ApplicationConfiguration);
      if (result) {
        WpfMessageBox.Show(this, "Successfully saved the current settings to " + ApplicationConfigurationSource + "\r\n" + ApplicationConfigurationSourceDetails, "Save settings", MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }


    public ServerStatusViewModel ServerStatusViewModel { get; }

  }

}
