/*
 * Keeps an open Popup placed next to its target when the host window moves. While the popup is
 * open, the behavior listens to the window's LocationChanged event and nudges the popup's
 * horizontal offset. Closing the popup drops that subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Catel.Windows.Interactivity;

namespace PLMPerformanceAnalytics.Behaviors
{
    public class MovePopupWithWindowBehavior : BehaviorBase<Popup>
    {
        private Popup popup;
        private Window window;

        protected override void Initialize()
        {
            base.Initialize();
            popup = AssociatedObject;
            popup.Opened += PopupOnOpened;
            popup.Closed += PopupOnClosed;
        }

        protected override void Uninitialize()
        {
            popup.Opened -= PopupOnOpened;
            if (window != null)
            {
                window.LocationChanged -= WindowOnLocationChanged;
                window = null;
            }
        }

        private void PopupOnOpened(object sender, EventArgs e)
        {
            // The window is looked up on each open, so the handler follows whichever window holds
            // the popup at that moment.
            window = Window.GetWindow(AssociatedObject);
            if (window != null)
            {
                 window.LocationChanged += WindowOnLocationChanged;
            }
        }

        private void PopupOnClosed(object sender, EventArgs e)
        {
            if (window != null)
            {
                window.LocationChanged -= WindowOnLocationChanged;
                window = null;
            }
        }

        private void WindowOnLocationChanged(object sender, EventArgs e)
        {
            // Setting the offset to a different value and straight back makes the popup recompute
            // its placement against the moved window, while the offset ends as it was.
            var h = AssociatedObject.HorizontalOffset;
            AssociatedObject.HorizontalOffset = h + 0.1d;
            AssociatedObject.HorizontalOffset = h;
        }
    }
}
