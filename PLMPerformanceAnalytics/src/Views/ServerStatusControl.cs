/*
 * Shows a live status feed from the PPA service by streaming text updates over gRPC into an
 * InfoSys display. The first time a ServerStatusViewModel becomes the DataContext, the control
 * builds the InfoSys display, gets a client and URL from the view model, and starts a reconnect
 * loop. Unloading cancels that loop and disposes the display. StartAsync keeps calling StreamLogs,
 * waiting longer after each failure. StreamLogs applies each received update to the display and
 * turns a cancelled RPC into OperationCanceledException, which ends the loop.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Valsalor.InfoSys;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Infrastructure.Logging;
using PLMPerformanceAnalytics.Rpc.ServerStatusService;
using PLMPerformanceAnalytics.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace PLMPerformanceAnalytics.Views {

  public partial class ServerStatusControl {

    private static readonly ILogger log = LogManager.GetLogger();
    /// <summary>
    /// Null until InitializeViewModel runs and again after StopAsync, so most calls reach it
    /// through null checks.
    /// </summary>
    private IInfoSys infoSys;
    /// <summary>
    /// Assigned from InitializeAsync before StartAsync runs, so StreamLogs sees it only after
    /// initialization.
    /// </summary>
    private ServerStatus.ServerStatusClient serverStatusClient = null!;


    public ServerStatusControl() {
      DataContextChanged += DataContextChangeHandler;
      Unloaded += OnUnloaded;
      InitializeComponent();
    }


    private IInfoSys InfoSys => infoSys;


    /// <summary>
    /// Created by StartAsync for each run of the loop and cancelled, disposed and cleared by
    /// StopAsync.
    /// </summary>
    private CancellationTokenSource? streamLogsCancellationTokenSource;


    private async void DataContextChangeHandler(object sender, DependencyPropertyChangedEventArgs e) {
      if (DataContext is not ServerStatusViewModel viewModel) return;
      // Unsubscribing before the await means only the first ServerStatusViewModel DataContext
      // starts a connection, and later changes are ignored.
      DataContextChanged -= DataContextChangeHandler;
      await InitializeViewModel(viewModel);
    }


    private async void OnUnloaded(object sender, RoutedEventArgs e) {
      if (DataContext is not ServerStatusViewModel viewModel) return;
      await UninitializeViewModel(viewModel);
    }


    private async Task InitializeViewModel(ServerStatusViewModel viewModel) {
      // The display must exist before InitializeAsync, because the view model receives it as an
      // argument.
      infoSys = new InfoSysViewModel(InfoSysControl, 500);
      InfoSys.Ex.NewLineMode = InfoSysNewLineMode.Soft;
      InfoSys.Ex.SetStatus1(null, "Status:", null, System.Drawing.Color.Transparent);
      InfoSys.Ex.SetStatus2(null, "Action:", null, System.Drawing.Color.Transparent);
      
      (serverStatusClient, string remoteUrl) = await viewModel.InitializeAsync(InfoSys!);
      // This await completes only when the loop stops, through cancellation or a cancelled RPC.
      await StartAsync(remoteUrl);
    }
    
    
    private async Task UninitializeViewModel(ServerStatusViewModel viewModel) {
      await StopAsync();
      await viewModel.UnloadAsync();
    }


    private async Task StartAsync(string remoteUrl) {
      log.Trace("StartAsync");
      if (infoSys is null) return;
      InfoSys.Ex.SetStatus2("disconnected", backColor: System.Drawing.Color.LightGray);
      streamLogsCancellationTokenSource = new CancellationTokenSource();
      CancellationToken cancellationToken = streamLogsCancellationTokenSource.Token;
      // The delay doubles after each failed attempt while it is below 128, giving waits of 1, 2,
      // 4, 8, 16, 32, 64 and 128 seconds, then 128 seconds on every later failure.
      int retryDelaySeconds = 1;

      while (!cancellationToken.IsCancellationRequested) {
        try {
          log.Trace("Trying to connect to PPA service at {0}...", remoteUrl);
          InfoSys?.Ex.Print($"Trying to connect to PPA service at {remoteUrl}...", false);
          InfoSys?.Ex.SetStatus1($"Trying to connect to PPA service at {remoteUrl}...");
          InfoSys?.Ex.SetStatus2("connecting", backColor: System.Drawing.Color.PaleGoldenrod);
          // When StreamLogs returns normally, for example after a handled timeout or Unavailable
          // status, the loop retries at once, with no wait and without resetting the delay.
          await StreamLogs(cancellationToken);
        }
        catch (OperationCanceledException) {
          InfoSys?.Ex.SetStatus1("Connection cancelled by user.");
          break;
        }
        catch (Exception ex) {
          log.Error(ex, "Connection to PPA service failed.");
          InfoSys?.Ex.Print($"Connection failed: {ex.Message}.", false);
          InfoSys?.Ex.Print($"Awaiting next try in {retryDelaySeconds} seconds.", false);
          // The wait is not tied to the token, so a stop request takes effect only after the wait
          // ends and the loop condition is checked.
          await Task.Delay(TimeSpan.FromSeconds(retryDelaySeconds));
          if (retryDelaySeconds < 128) {
            retryDelaySeconds *= 2;
          }
        }
        finally {
          // Runs after every attempt, including the one that breaks on cancellation, so the final
          // status always reads disconnected.
          log.Trace("Disconnected from PPA service.");
          InfoSys?.Ex.SetStatus2("disconnected", backColor: System.Drawing.Color.LightGray);
        }
      }
    }


    private async Task StopAsync() {
      if (streamLogsCancellationTokenSource is not null) {
        await streamLogsCancellationTokenSource.CancelAsync();
        streamLogsCancellationTokenSource.Dispose();
        streamLogsCancellationTokenSource = null;
        await Task.Delay(100);
      }

      // Disposal happens after cancellation, so the loop is told to stop before the display it
      // writes to goes away.
      infoSys?.Dispose();
      infoSys = null;
    }


    private async Task StreamLogs(CancellationToken cancellationToken) {
      // Without a client this returns at once, which StartAsync counts as a normal end of an
      // attempt.
      if (serverStatusClient is null) return;
      try {
        log.Trace("Requesting {0}...", "StreamInfoSys");
        using AsyncServerStreamingCall<InfoSysUpdate> serverInfoSys = serverStatusClient.StreamInfoSys(new(), cancellationToken: cancellationToken);
        // The status changes to connected only when the first message arrives, not when the call
        // is created.
        bool justConnected = true;
        log.Trace("Entering {0} loop...", "ResponseStream");
        while (await serverInfoSys.ResponseStream.MoveNext(cancellationToken)) {
          if (justConnected) {
            log.Trace("{0} loop started.", "ResponseStream");
            InfoSys.Ex.SetStatus1("Receiving PPA service status data stream...");
            InfoSys.Ex.SetStatus2("connected", backColor: System.Drawing.Color.PaleGreen);
            justConnected = false;
          }
          InfoSysUpdate update = serverInfoSys.ResponseStream.Current;
          log.Trace("Received {0} update from {1}", update.UpdateType, "ResponseStream");
          // Cleared empties the list, Set clears it and then prints, and Appended prints without a
          // line feed. Status, progress and None updates are ignored, while an unknown type throws
          // into the general catch below.
          switch (update.UpdateType) {
            case InfoSysUpdateType.UpdateTypeTextCleared:
              InfoSys!.PrintInfoListClear();
              break;
            case InfoSysUpdateType.UpdateTypeTextSet:
              InfoSys!.PrintInfoListClear();
              InfoSys!.Print(update.Text);
              break;
            case InfoSysUpdateType.UpdateTypeTextAppended:
              InfoSys!.Print(update.Text, lf: false);
              break;
            case InfoSysUpdateType.UpdateTypeNone:
              break;
            case InfoSysUpdateType.UpdateTypeStatusTextChanged:
              break;
            case InfoSysUpdateType.UpdateTypeProgressChanged:
              break;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
      }
      catch (Exception ex) when (ex is RpcConnectionTimeoutException || ex.EnumerateNestedExceptions().Any(x => x is RpcConnectionTimeoutException)) {
        log.Warn("Timeout while trying to connect to server status.");
        InfoSys.Ex.SetStatus2("disconnected");
        InfoSys.Ex.Print("Timeout trying to connect.", false);
      }
      catch (RpcException ex) when (ex.StatusCode == StatusCode.Cancelled) {
        log.Warn("Cancelled connection to server status: {0}", ex.Message);
        InfoSys.Print($"Status-Stream was cancelled ({ex.Message})");
        // Rethrown as OperationCanceledException so StartAsync stops the loop instead of retrying.
        throw new OperationCanceledException(ex.Message, ex);
      }
      catch (RpcException ex) when (ex.StatusCode == StatusCode.Unavailable) {
        log.Warn("The server status is no longer available: {0}", ex.Message);
        InfoSys.Ex.SetStatus2("disconnected");
        InfoSys.Print($"RPC-Connection to service is no longer available ({ex.Message})");
      }
      catch (Exception ex) {
        log.Error(ex, "Failed to stream server logs: {0}", ex.Message);
        throw;
      }
    }

  }

}
