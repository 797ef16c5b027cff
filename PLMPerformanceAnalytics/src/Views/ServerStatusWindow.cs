/*
 * Provides two ways to open the server status view, each with a fresh ServerStatusViewModel. One
 * shows it in this window, and the other wraps it in a ServerStatusControl, which connects once
 * the DataContext is set.
 */
using PLMPerformanceAnalytics.ViewModels;
using System.Windows;
using System.Windows.Controls;


namespace PLMPerformanceAnalytics.Views {

  public partial class ServerStatusWindow {

    public ServerStatusWindow() {
      InitializeComponent();
    }


    public static void ShowAsNewWindow() {
      ServerStatusViewModel viewModel = new();
      ServerStatusWindow window = new ServerStatusWindow { DataContext = viewModel, };
      window.Show();
    }


    public static Control GetAsNewControl() {
      ServerStatusViewModel viewModel = new();
      return new ServerStatusControl { DataContext = viewModel, };
    }

  }

}
