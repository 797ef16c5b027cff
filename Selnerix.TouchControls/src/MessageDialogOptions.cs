/*
 * Optional settings read by the MessageDialog show methods. Null brushes and DefaultButtons fall
 * back to values captured at the dialog's first show. Width and MaxWidth apply only when set, and
 * DefaultButtonClickedHandler stays subscribed only while one show call waits.
 */
using System.Windows.Media;
using System;

namespace Selnerix.TouchControls
{
    /// <summary>
    /// Conveys optional arguments for MessageDialog extensions
    /// </summary>
    public class MessageDialogOptions
    {
        /* PUBLIC */
        /* PUBLIC - Properties */
        public Brush HeaderForegroundBrush { get; set; }
        public Brush HeaderBackgroundBrush { get; set; }
        public Brush ContentForegroundBrush { get; set; }
        public Brush ContentBackgroundBrush { get; set; }
        public MessageDialogDefaultButtons? DefaultButtons { get; set; }
        public MessageDialogDefaultButton? DefaultSelectedButton { get; set; }
        public EventHandler<DefaultButtonClickedEventArgs> DefaultButtonClickedHandler { get; set; }
        public MessageInlineElements InlineElements { get; set; }
        public double? Width { get; set; }
        public double? MaxWidth { get; set; }
        public bool WrapLongLines { get; set; }
    }
}
