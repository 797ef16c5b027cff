/*
 * Shows modal message boxes through the message dialog hosted by the application's MainViewWindow,
 * in a blocking form and an awaitable form. Both public entry points pass their arguments to
 * ShowMessageImpl. ShowMessageImpl picks a header brush pair by severity, shows the dialog, and
 * afterwards returns keyboard focus to the element that held it before. The three brush pairs live
 * in static fields, are created lazily on first use, and are shared by every dialog. Warning and
 * error pairs are frozen white-on-colour brushes, while the default pair holds two nulls.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Selnerix.TouchControls;

namespace PLMPerformanceAnalytics
{

    public class Dialogs
    {

        /// <summary>
        /// Pair with both items null, returned when neither warning nor error is requested; it is
        /// created on the first call to GetMessageHeaderBrushes like the other two pairs.
        /// </summary>
        private static Tuple<Brush, Brush> defaultHeaderBrushes;

        private static Tuple<Brush, Brush> warningHeaderBrushes;

        private static Tuple<Brush, Brush> errorHeaderBrushes;

        /// <summary>
        /// Prefers Application.Current.MainWindow when it is a MainViewWindow, and otherwise takes
        /// the first open MainViewWindow among the application's windows. If neither exists it
        /// throws InvalidOperationException instead of returning null.
        /// </summary>
        public static Views.MainViewWindow GetMainWindow()
        {
            return Application.Current.MainWindow as Views.MainViewWindow ?? Application.Current.Windows.OfType<Views.MainViewWindow>().FirstOrDefault() ?? throw new InvalidOperationException("Unable to locate a MessageDialog on the MainViewWindow.");
        }

        public static MessageDialogDefaultButton ShowMessage(string text,
                                       string caption,
                                       MessageDialogDefaultButtons buttons = MessageDialogDefaultButtons.OK,
                                       MessageDialogDefaultButton defaultButton = MessageDialogDefaultButton.OK,
                                       bool isWarning = false,
                                       bool isError = false)
        {
            // With useAsync false, ShowMessageImpl takes the blocking ShowDialog branch and
            // reaches no await, so the returned task has already completed and Result returns the
            // chosen button.
            return ShowMessageImpl(false, text, caption, buttons, defaultButton, isWarning, isError).Result;
        }

        public static async Task<MessageDialogDefaultButton> ShowMessageAsync(string text,
                                                       string caption,
                                                       MessageDialogDefaultButtons buttons = MessageDialogDefaultButtons.OK,
                                                       MessageDialogDefaultButton defaultButton = MessageDialogDefaultButton.OK,
                                                       bool isWarning = false,
                                                       bool isError = false,
                                                       bool isCancelButtonVisible = false)
        {
            // A visible cancel button extends Ok to OkCancel and YesNo to YesNoCancel.
            if (isCancelButtonVisible)
                buttons = buttons switch
                {
                    MessageDialogDefaultButtons.Ok => MessageDialogDefaultButtons.OkCancel,
                    MessageDialogDefaultButtons.YesNo => MessageDialogDefaultButtons.YesNoCancel,
                    _ => buttons,
                };
            // Only this overload offers isCancelButtonVisible; button sets other than the two
            // mapped above pass through unchanged.
            return await ShowMessageImpl(true, text, caption, buttons, defaultButton, isWarning, isError);
        }

        /// <summary>
        /// useAsync picks between awaiting ShowDialogAsync and calling the blocking ShowDialog;
        /// both branches get the same caption, text, brushes, button set and default button.
        /// </summary>
        static async Task<MessageDialogDefaultButton> ShowMessageImpl(bool useAsync,
                                                       string text,
                                                       string caption,
                                                       MessageDialogDefaultButtons buttons,
                                                       MessageDialogDefaultButton defaultButton,
                                                       bool isWarning = false,
                                                       bool isError = false)
        {
            var dialog = GetMainWindow().MessageDialog;
            var messageHeaderBrushes = GetMessageHeaderBrushes(isWarning, isError);
            // Captured before the dialog opens because showing the dialog moves keyboard focus; it
            // is restored afterwards so the calling control gets focus back.
            var startingFocusedElement = Keyboard.FocusedElement;
            // This initial Cancel is always overwritten by one of the two branches below.
            MessageDialogDefaultButton result = MessageDialogDefaultButton.Cancel;
            if (useAsync)
                result = await dialog.ShowDialogAsync(caption, text, messageHeaderBrushes, defaultButtons: buttons, defaultSelectedButton: defaultButton);
            else
                result = dialog.ShowDialog(caption, text, messageHeaderBrushes, defaultButtons: buttons, defaultSelectedButton: defaultButton);
            if (startingFocusedElement is not null)
                Keyboard.Focus(startingFocusedElement);
            return result;
        }

        static Tuple<Brush, Brush> GetMessageHeaderBrushes(bool isWarning = false, bool isError = false)
        {
            defaultHeaderBrushes ??= new Tuple<Brush, Brush>(null, null);
            warningHeaderBrushes ??= CreateHeaderBrushes(Colors.DarkOrange);
            errorHeaderBrushes   ??= CreateHeaderBrushes(Colors.DarkRed);
            // Error takes precedence over warning: with both flags true the dark red pair is
            // returned, and with both false the null pair.
            return isError ? errorHeaderBrushes : isWarning ? warningHeaderBrushes : defaultHeaderBrushes;
        }

        /// <summary>
        /// Returns (font, background), with white text over the given colour. Both brushes are
        /// frozen, which makes them unmodifiable and usable from any thread, so the cached
        /// instances can be shared by all dialogs.
        /// </summary>
        static Tuple<Brush, Brush> CreateHeaderBrushes(Color backgroundColor)
        {
            var fontBrush = new SolidColorBrush(Colors.White);
            var backBrush = new SolidColorBrush(backgroundColor);
            fontBrush.Freeze();
            backBrush.Freeze();
            return new Tuple<Brush, Brush>(fontBrush, backBrush);
        }
    }
}
