/*
 * Decides which chart axes zoom by switching IsVerticalZoomEnabled and IsHorizontalZoomEnabled
 * just before mouse input reaches the chart. While the left button is down only horizontal zoom is
 * enabled, and the wheel picks axes from the modifier keys. Any change of the chart's window
 * rectangle enables both axes again, and ResetScalingAndZoom restores the scale to 1 and resets
 * the zoom.
 */
using System.Windows.Input;
using Catel.Windows.Interactivity;
using Infragistics.Controls.Charts;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class XamDataChartZoomAndPanBehavior : BehaviorBase<XamDataChart>
    {
        private XamDataChart Chart => AssociatedObject;

        protected override void Initialize()
        {
            Chart.MouseLeftButtonDown += ChartOnMouseLeftButtonDown;
            Chart.MouseLeftButtonUp += ChartOnMouseLeftButtonUp;
            Chart.PreviewMouseWheel += ChartOnPreviewMouseWheel;
            Chart.WindowRectChanged += OnWindowRectChanged;
        }

        protected override void Uninitialize()
        {
            Chart.MouseLeftButtonDown -= ChartOnMouseLeftButtonDown;
            Chart.MouseLeftButtonUp -= ChartOnMouseLeftButtonUp;
            Chart.PreviewMouseWheel -= ChartOnPreviewMouseWheel;
            Chart.WindowRectChanged -= OnWindowRectChanged;
        }

        private void ChartOnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Turned back on by the button-up handler or by the next window change.
            Chart.IsVerticalZoomEnabled = false;
        }

        private void ChartOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Chart.IsVerticalZoomEnabled = true;
        }

        private void ChartOnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var shift = VALSALOR.Tools.KeyboardApi.ShiftKeyDown;
            var ctrl = VALSALOR.Tools.KeyboardApi.CtrlKeyDown;

            // With no modifier the wheel zooms only horizontally. Shift enables both axes and Ctrl
            // enables only vertical, and Ctrl wins when both keys are held.
            Chart.IsVerticalZoomEnabled = shift || ctrl;
            Chart.IsHorizontalZoomEnabled = !ctrl;
        }

        /// <summary>
        /// Enables both axes again after each zoom or pan, so the limits set by the wheel and
        /// button handlers last for only one change.
        /// </summary>
        private void OnWindowRectChanged(object sender, RectChangedEventArgs e)
        {
            Chart.IsVerticalZoomEnabled = true;
            Chart.IsHorizontalZoomEnabled = true;
        }

        public void ResetScalingAndZoom()
        {
            Chart.WindowScaleVertical = 1;
            Chart.WindowScaleHorizontal = 1;
            Chart.ResetZoom();
        }
    }
}
