/*
 * Adapts a WPF TextBox to the generic wrapper base by overriding its text, color, tag, name and
 * thread-marshalling members. Setting Text clears the box and then appends. Each append adds to a
 * running character count that Clear resets, so EstimatedTextLength counts only text written
 * through this wrapper, not edits made to the control directly. A hidden TextBox captures the
 * control's scrolling, wrapping and input settings at construction, so SetupDefault can restore
 * them later. Cross-thread calls go through the control's Dispatcher.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Valsalor.InfoSys
{
    public class TextBoxControlWrapper : TextBoxControlWrapper<System.Windows.Controls.TextBox>
    {
        /// <summary>
        /// This box is never displayed; it only holds the settings captured in the constructor and
        /// is the source that SetupDefault copies from.
        /// </summary>
        private readonly System.Windows.Controls.TextBox defaultPropertiesTextBox;
        /// <summary>
        /// Characters appended since the last Clear; the checked addition throws OverflowException
        /// instead of wrapping past int.MaxValue.
        /// </summary>
        private int estimatedTextLengthLp;

        public TextBoxControlWrapper(System.Windows.Controls.TextBox control) : base(control)
        {
            defaultPropertiesTextBox = new System.Windows.Controls.TextBox();
            CopyTextBoxDefaultProperties(control, defaultPropertiesTextBox);
        }

        public override object GetTag(System.Windows.Controls.TextBox controlInstance_in)
        {
            return controlInstance_in.Tag;
        }

        public override void SetTag(System.Windows.Controls.TextBox controlInstance_in, object value)
        {
            controlInstance_in.Tag = value;
        }

        public override string GetName(System.Windows.Controls.TextBox controlInstance_in)
        {
            return controlInstance_in.Name;
        }

        public override void ForceRedraw()
        {
            ControlInstance.InvalidateVisual();
        }

        public override string Text
        {
            get
            {
                return ControlInstance.Text;
            }
            set
            {
                // Clear also zeroes the estimate, so setting "abc" leaves it at 3 rather than the
                // old count plus 3.
                Clear();
                AppendText(value);
            }
        }

        public override int TextLength
        {
            get
            {
                return ControlInstance.Text.Length;
            }
        }

        public override int EstimatedTextLength
        {
            get
            {
                return estimatedTextLengthLp;
            }
        }

        public override void AppendText(string textToAppend)
        {
            ControlInstance.AppendText(textToAppend);
            // Scrolling after every append keeps the newest text in view.
            ControlInstance.ScrollToEnd();

            // Null or empty appends leave the count unchanged, and the guard keeps Length from
            // being read on null.
            if (!string.IsNullOrEmpty(textToAppend))
            {
                estimatedTextLengthLp = checked(estimatedTextLengthLp + textToAppend.Length);
            }
        }

        public override System.Drawing.Color BackColor
        {
            get
            {
                return ColorConversion.ToDrawingColor(ControlInstance.Background);
            }
            set
            {
                ControlInstance.Background = ColorConversion.ToWpfBrush(value);
            }
        }

        public override System.Drawing.Color ForeColor
        {
            get
            {
                return ColorConversion.ToDrawingColor(ControlInstance.Foreground);
            }
            set
            {
                ControlInstance.Foreground = ColorConversion.ToWpfBrush(value);
            }
        }

        public override void Clear()
        {
            ControlInstance.Clear();
            estimatedTextLengthLp = 0;
        }

        private void CopyTextBoxDefaultProperties(System.Windows.Controls.TextBox source, System.Windows.Controls.TextBox destination)
        {
            destination.UndoLimit = source.UndoLimit;
            destination.VerticalScrollBarVisibility = source.VerticalScrollBarVisibility;
            destination.HorizontalScrollBarVisibility = source.HorizontalScrollBarVisibility;
            destination.AcceptsReturn = source.AcceptsReturn;
            destination.AcceptsTab = source.AcceptsTab;
            destination.TextWrapping = source.TextWrapping;
        }

        public override void SetupDefault()
        {
            // This reverses the constructor's copy, writing the saved settings back onto the live
            // control.
            CopyTextBoxDefaultProperties(defaultPropertiesTextBox, ControlInstance);
        }

        public override bool GetInvokeRequired(System.Windows.Controls.TextBox controlInstance_in)
        {
            // CheckAccess is true on the Dispatcher's own thread, so marshalling is reported as
            // needed only for calls from other threads.
            return !controlInstance_in.Dispatcher.CheckAccess();
        }

        public override IAsyncResult BeginInvoke(System.Windows.Controls.TextBox controlInstance_in, Delegate method, params object[] args)
        {
            // The call is queued without waiting, and the DispatcherOperation's Task is returned
            // because Task implements IAsyncResult.
            return controlInstance_in.Dispatcher.BeginInvoke(method, args).Task;
        }

        public override object Invoke(System.Windows.Controls.TextBox controlInstance_in, Delegate method, params object[] args)
        {
            // Blocks the caller until the delegate has run on the control's thread, then returns
            // its result.
            return controlInstance_in.Dispatcher.Invoke(method, args);
        }
    }
}
