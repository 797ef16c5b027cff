/*
 * Offers a System.Windows.MessageBox-style API over the touch-control MessageDialog. Every
 * overload ends in the handle-based Show, which maps the WPF button, image and result enums onto
 * the dialog's options and colours the header by severity. It can append a collapsible exception
 * report as an inline element, sizes the dialog to the screen under the mouse pointer, and maps
 * the pressed button back to a MessageBoxResult.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using VALSALOR.Tools;
using Selnerix.TouchControls;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace PLMPerformanceAnalytics;

public static class WpfMessageBox
{
    public static MessageBoxResult Show(string messageBoxText, string caption,
        MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage? image = default,
        MessageBoxResult? defaultResult = default, Exception? exception = default,
        MessageInlineElements? inlineElements = null
    )
    {
        return Show(IntPtr.Zero, messageBoxText, caption, buttons, image, defaultResult, exception, inlineElements);
    }
    
    /// <summary>
    /// With the Error image passed, the default caption is shown as "Error - An exception occurred"
    /// with a dark red header.
    /// </summary>
    public static MessageBoxResult Show(Exception exception, string? caption = default)
    {
        return Show(IntPtr.Zero, exception.Message, caption ?? "An exception occurred", image: MessageBoxImage.Error,
            defaultResult: MessageBoxResult.OK, exception: exception);
    }

    public static MessageBoxResult Show(Window ownerWindow, string messageBoxText, string caption,
        MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage? image = default,
        MessageBoxResult? defaultResult = default, Exception? exception = default,
        MessageInlineElements? inlineElements = null
    )
    {
        // A window that has not been shown yet has no handle, which gives IntPtr.Zero, and the
        // core overload treats that as no owner.
        var ownerWindowHandle = new WindowInteropHelper(ownerWindow).Handle;
        return Show(ownerWindowHandle, messageBoxText, caption, buttons, image, defaultResult, exception, inlineElements);
    }

    public static MessageBoxResult Show(IntPtr ownerWindowHandle, string messageBoxText, string caption,
        MessageBoxButton buttons = MessageBoxButton.OK, MessageBoxImage? image = default,
        MessageBoxResult? defaultResult = default, Exception? exception = default,
        MessageInlineElements? inlineElements = null
    )
    {
        // Only Error and Warning add a prefix; for example, Warning with "Save settings" gives
        // "Warning - Save settings", and other images leave the caption unchanged.
        if (image is not null)
            caption = $@"{image switch
            {
                MessageBoxImage.Error => "Error - ",
                MessageBoxImage.Warning => "Warning - ",
                _ => ""
            }}{caption}";
        
        // Item1 is the header foreground and Item2 the background; with no image, or any image
        // other than Error or Warning, both are null.
        var dialogHeaderColors = image is not null ? image switch
        {
            MessageBoxImage.Error =>
                new Tuple<Brush, Brush>(new SolidColorBrush(Colors.White), new SolidColorBrush(Colors.DarkRed)),
            MessageBoxImage.Warning => new Tuple<Brush, Brush>(new SolidColorBrush(Colors.White),
                new SolidColorBrush(Colors.DarkOrange)),
            _ => new Tuple<Brush, Brush>(null!, null!)
        }: new Tuple<Brush, Brush>(null!, null!);

        // Any MessageBoxButton value beyond the four mapped here throws before a dialog is shown.
        var defaultButtons = buttons switch
        {
            MessageBoxButton.OK => MessageDialogDefaultButtons.OKOnly,
            MessageBoxButton.OKCancel => MessageDialogDefaultButtons.OKCancel,
            MessageBoxButton.YesNo => MessageDialogDefaultButtons.YesNo,
            MessageBoxButton.YesNoCancel => MessageDialogDefaultButtons.YesNoCancel,
            _ => throw new ArgumentOutOfRangeException(nameof(buttons), buttons, null)
        };

        MessageDialogDefaultButton? defaultSelectedButton;

        // A requested result other than OK, Cancel, Yes or No maps to null and falls through to
        // the per-button-set default below.
        if (defaultResult is not null)
            defaultSelectedButton = defaultResult switch
            {
                MessageBoxResult.OK => MessageDialogDefaultButton.OK,
                MessageBoxResult.Cancel => MessageDialogDefaultButton.Cancel,
                MessageBoxResult.Yes => MessageDialogDefaultButton.Yes,
                MessageBoxResult.No => MessageDialogDefaultButton.No,
                _ => null
            };
        else
            defaultSelectedButton = null;

        // Without a usable defaultResult, the affirmative button is preselected: OK for the OK
        // sets and Yes for the Yes sets.
        defaultSelectedButton ??= defaultButtons switch
        {
            MessageDialogDefaultButtons.OKOnly => MessageDialogDefaultButton.OK,
            MessageDialogDefaultButtons.OKCancel => MessageDialogDefaultButton.OK,
            MessageDialogDefaultButtons.YesNo => MessageDialogDefaultButton.Yes,
            MessageDialogDefaultButtons.YesNoCancel => MessageDialogDefaultButton.Yes,
            _ => null
        };

        var screen = WpfScreen.FromMousePosition();

        if (exception is not null)
        {
            // The assembly version is passed into the formatted report, and the "Appl.Msg.:" label
            // in it is relabelled to "Appl.Ver.:".
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            var str     = JF_ErrHandler_cls.MyAppl_ExToStr(JF_ErrHandler_cls.Appl_ErrMsg_Enum.AllTypes, exception, $"{version}");
            str = str.Replace("Appl.Msg.:", "Appl.Ver.:");

            var textBox = new TextBox()
            {
                TextWrapping    = TextWrapping.NoWrap,
                Text            = str,
                FontSize        = 10,
                FontFamily      = new FontFamily("Consolas,Courier New,Monospace"),
                FontWeight      = FontWeights.Normal,
                IsReadOnly      = true,
                BorderThickness = new Thickness(0),
                Background      = Brushes.Transparent
            };
            var scrollViewer = new ScrollViewer()
            {
                Content                     = textBox,
                MaxHeight                   = screen.Rect.Height * 0.6,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility   = ScrollBarVisibility.Auto
            };
            var expander = new Expander()
            {
                Content    = scrollViewer,
                Header     = "Exception details",
                IsExpanded = false
            };

            // A caller-supplied inlineElements object is changed in place. The key must match the
            // "[inline:expandableExceptionDetails]" placeholder appended to the text below.
            inlineElements ??= new MessageInlineElements();
            inlineElements.Add("expandableExceptionDetails", expander);

            messageBoxText += Environment.NewLine + Environment.NewLine + "[inline:expandableExceptionDetails]";
        }

        // IntPtr.Zero selects the popup overload without an owner window.
        var md = (ownerWindowHandle == IntPtr.Zero 
            ? MessageDialog.GetPopupWindow()
            : MessageDialog.GetPopupWindow(ownerWindowHandle))
            .ShowDialog(
                caption, messageBoxText, new MessageDialogOptions
                {
                    HeaderForegroundBrush  = dialogHeaderColors.Item1,
                    HeaderBackgroundBrush  = dialogHeaderColors.Item2,
                    DefaultButtons         = defaultButtons,
                    DefaultSelectedButton  = defaultSelectedButton,
                    InlineElements         = inlineElements,
                    MaxWidth               = screen.Rect.Width * 0.95,
                    WrapLongLines          = true
                });

        // Any dialog result other than the four buttons throws rather than being mapped.
        return md switch
        {
            MessageDialogDefaultButton.OK => MessageBoxResult.OK,
            MessageDialogDefaultButton.Cancel => MessageBoxResult.Cancel,
            MessageDialogDefaultButton.Yes => MessageBoxResult.Yes,
            MessageDialogDefaultButton.No => MessageBoxResult.No,
            _ => throw new ArgumentOutOfRangeException()
        };
    }
}
