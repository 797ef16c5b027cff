/*
 * Main window that uses one gRPC channel, created in the constructor and shared by a status client
 * and a configuration client. Pause and Resume send SetStatus requests through
 * RpcExtensions.TryRequestAsync, which reports progress to the InfoSys panel created when the
 * window has loaded. Setup opens a property editor on the service configuration and, when that
 * editor closes, offers to send the edited configuration to the service. Closing the window calls
 * Shutdown on the status client and then disposes the channel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Google.Protobuf.WellKnownTypes;

using Grpc.Core;
using Grpc.Net.Client;

using Valsalor.InfoSys;

using JFPropertyEditor.Wpf;

using Selnerix.TouchControls;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Rpc.ServerConfigurationService;
using PLMPerformanceAnalytics.Rpc.ServerStatusService;
using Status = PLMPerformanceAnalytics.Rpc.ServerStatusService.Status;
using PLMPerformanceAnalytics.Views;

namespace PLMPerformanceAnalytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until WindowLoadedHandler runs; the InfoSys property asserts it is non-null, so
        /// handlers that use it must run after Loaded.
        /// </summary>
        InfoSysViewModel? infoSys;
        GrpcChannel? channel;
        readonly ServerStatus.ServerStatusClient serverStatusClient;
        readonly ServerConfiguration.ServerConfigurationClient serverConfigurationClient;

        InfoSysViewModel InfoSys => infoSys!;
        
        public MainWindow()
        {
            Loaded += WindowLoadedHandler;
            InitializeComponent();
            channel = GrpcConnectionFactory.CreateGrpcChannel(ApplicationConfiguration.Instance);
            serverStatusClient = new ServerStatus.ServerStatusClient(channel);
            serverConfigurationClient = new ServerConfiguration.ServerConfigurationClient(channel);
            Closed += OnClosed;
        }

        /// <summary>
        /// An RpcException from Shutdown is swallowed so closing goes ahead when the service cannot
        /// be reached. The finally disposes the channel in every case, and other exceptions still
        /// propagate after that.
        /// </summary>
        private void OnClosed(object? sender, EventArgs e)
        {
            try
            {
                serverStatusClient.Shutdown(new Empty());
            }
            catch (RpcException)
            {
            }
            finally
            {
                channel.Dispose();
            }
        }

        void WindowLoadedHandler(object? sender, EventArgs e)
        {
            Initialized -= WindowLoadedHandler;
            infoSys = new InfoSysViewModel(InfoSysControl, 500);
            InfoSys.Print("InfoSys initialized.", true);
        }

        async void OnPauseClick(object sender, RoutedEventArgs e)
        {
            SetStatusRequest setPauseRequest = new()
            {
                NewStatus = Status.Pause
            };
            // The lambda defers the call so TryRequestAsync starts it itself and can catch its
            // failures. The result is discarded because feedback goes to InfoSys.
            _ = await TryRequestAsync(() => serverStatusClient.SetStatusAsync(setPauseRequest, RpcExtensions.GetTimeoutCallOptions()), requestMessage: "Requesting service pause...", successMessage: $"Service pause requested.");
        }

        /// <summary>
        /// Thin wrapper that binds this window's InfoSys to RpcExtensions.TryRequestAsync.
        /// </summary>
        Task<(bool isSuccessful, TRes response)> TryRequestAsync<TRes>(Func<AsyncUnaryCall<TRes>> request, string? requestMessage = null, string? successMessage = null)
        {
            return RpcExtensions.TryRequestAsync(request, InfoSys, requestMessage, successMessage);
        }

        async void OnResumeClick(object sender, RoutedEventArgs e)
        {
            SetStatusRequest setResumeRequest = new()
            {
                NewStatus = Status.ReceiveAndSend
            };
            _ = await TryRequestAsync(() => serverStatusClient.SetStatusAsync(setResumeRequest, RpcExtensions.GetTimeoutCallOptions()), requestMessage: "Requesting service resume...", successMessage: $"Service resume requested.");
        }

        void OnShowServerStatusClick(object sender, RoutedEventArgs e)
        {
            ServerStatusWindow.ShowAsNewWindow();
        }

        void OnSetupClick(object sender, RoutedEventArgs e)
        {
            // The same instance is stored in window.Tag, so SetupWindowOnClosing serializes
            // exactly the object that was edited.
            var cfg = ApplicationConfiguration.Instance.ServiceConfiguration;
            _ = PropertyEditor.Show(cfg, null,
              (window) =>
              {
                  window.MinWidth = 1000;
                  window.Closing += SetupWindowOnClosing;
                  window.Tag = cfg;
              }, nameColumnWidth: 200);
        }

        /// <summary>
        /// Cancel keeps the editor open. Yes sends the configuration as JSON through the blocking
        /// UpdateConfiguration. No closes the editor without sending anything.
        /// </summary>
        void SetupWindowOnClosing(object? sender, CancelEventArgs e)
        {
            var message = "Do you want to save the settings to the PPA service?";
            var caption = "Save settings";
            var window = (Window)sender;
            var saveResult = WpfMessageBox.Show(window, message, caption, MessageBoxButton.YesNoCancel);
            switch (saveResult)
            {
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
                case MessageBoxResult.Yes:
                    var serviceConfiguration = (ServiceConfiguration)window.Tag;
                    var serializedConfiguration = new SerializedConfiguration
                    {
                        ServiceConfigurationJson = serviceConfiguration.ToJson()
                    };
                    try
                    {
                        _ = serverConfigurationClient.UpdateConfiguration(serializedConfiguration);
                    }
                    catch (RpcException ex)
                    {
                        // On failure the error detail is shown and the editor stays open, so the
                        // user can retry or cancel.
                        _ = WpfMessageBox.Show(window, $"Saving the settings failed: {ex.Status.Detail}", caption, MessageBoxButton.OK);
                        e.Cancel = true;
                    }
                    break;
                default:
                    break;
            }

        }
    }
}
