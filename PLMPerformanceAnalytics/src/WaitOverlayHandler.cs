/*
 * Shows the main window's wait overlay for the lifetime of a using scope: construction shows it
 * unless disabled, and Dispose hides it. Each change runs synchronously through AsyncContext.Run,
 * is dispatched at Render priority and is followed by a layout pass before the caller continues.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Nito.AsyncEx;

namespace PLMPerformanceAnalytics;

public class WaitOverlayHandler : IDisposable
{
    private readonly FrameworkElement waitOverlay;

    public WaitOverlayHandler() : this(true)
    {
    }

    public WaitOverlayHandler(bool enabled)
    {
        waitOverlay = Dialogs.GetMainWindow().WaitOverlay;
        SetVisibility(enabled);
    }

    private void SetVisibility(bool enabled)
    {
        AsyncContext.Run(() => SetVisibilityAsync(enabled));
    }

    private async Task SetVisibilityAsync(bool enabled)
    {
        await waitOverlay.Dispatcher.InvokeAsync(() =>
        {
            waitOverlay.Visibility = enabled ? Visibility.Visible : Visibility.Hidden;
            waitOverlay.UpdateLayout();
        }, DispatcherPriority.Render);

        await Task.Yield();
    }

    public void Dispose()
    {
        SetVisibility(false);
    }
}
