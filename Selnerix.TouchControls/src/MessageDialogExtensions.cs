/*
 * Extension methods that open a MessageDialog with a header, content and options, wait until it
 * closes, and return its DialogResult. The blocking and async public paths both go through
 * ShowMessageDialog. On first use it captures the dialog's original brushes, header, content and
 * default buttons into static fields, and it falls back to them for any value left null. It then
 * turns the content string into a TextBlock through PrepareContent and sets IsOpen. Waiting polls
 * IsOpen every 20 ms: the blocking path pumps the dispatcher on the calling thread, while the
 * async path polls from a thread-pool task that reads IsOpen through the dispatcher. A click
 * handler given in the options is subscribed for one showing and removed once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;


namespace Selnerix.TouchControls
{
    public static class MessageDialogExtensions
    {
        /* PRIVATE */
        /* PRIVATE - Static Attributes */
        private static Tuple<Brush, Brush> initialHeaderBrushes;
        /// <summary>
        /// Content foreground and background, captured once and reused in the same way as the
        /// header brushes.
        /// </summary>
        private static Tuple<Brush, Brush> initialContentBrushes;
        /// <summary>
        /// Holds the dialog's original header and content, so later calls passing null reuse
        /// them.
        /// </summary>
        private static Tuple<string, string> initialHeaderAndContent;

        /// <summary>
        /// Buttons of the first dialog shown, used whenever a call passes no DefaultButtons; null
        /// only until that first show.
        /// </summary>
        private static MessageDialogDefaultButtons? initialDefaultButtons = null;


        /* PUBLIC */
        /* PUBLIC - Static Methods */
        public static MessageDialogDefaultButton ShowDialog(this MessageDialog messageDialog,
            string header = null, string content = null,
            Tuple<Brush, Brush> headerBrushes = null, Tuple<Brush, Brush> contentBrushes = null,
            MessageDialogDefaultButtons? defaultButtons = default, MessageDialogDefaultButton? defaultSelectedButton = default,
            EventHandler<DefaultButtonClickedEventArgs> defaultButtonClickedHandler = null,
            MessageInlineElements inlineElements = null)
        {
            // Item1 of each tuple becomes the foreground and Item2 the background. Width, MaxWidth
            // and WrapLongLines stay at their defaults, so text shown through this overload is not
            // wrapped.
            var options = new MessageDialogOptions
            {
                HeaderForegroundBrush = headerBrushes?.Item1,
                HeaderBackgroundBrush = headerBrushes?.Item2,
                ContentForegroundBrush = contentBrushes?.Item1,
                ContentBackgroundBrush = contentBrushes?.Item2,
                DefaultButtons = defaultButtons,
                DefaultSelectedButton = defaultSelectedButton,
                DefaultButtonClickedHandler = defaultButtonClickedHandler,
                InlineElements = inlineElements,
            };
            return messageDialog.ShowDialog(header, content, options);
        }

        /// <summary>
        /// Async twin of the tuple overload above: it builds the same options and returns the task
        /// of the options-based ShowDialogAsync without awaiting it.
        /// </summary>
        public static Task<MessageDialogDefaultButton> ShowDialogAsync(this MessageDialog messageDialog,
            string header = null, string content = null,
            Tuple<Brush, Brush> headerBrushes = null, Tuple<Brush, Brush> contentBrushes = null,
            MessageDialogDefaultButtons? defaultButtons = default, MessageDialogDefaultButton? defaultSelectedButton = default,
            EventHandler<DefaultButtonClickedEventArgs> defaultButtonClickedHandler = null,
            MessageInlineElements inlineElements = null)
        {
            var options = new MessageDialogOptions
            {
                HeaderForegroundBrush = headerBrushes?.Item1,
                HeaderBackgroundBrush = headerBrushes?.Item2,
                ContentForegroundBrush = contentBrushes?.Item1,
                ContentBackgroundBrush = contentBrushes?.Item2,
                DefaultButtons = defaultButtons,
                DefaultSelectedButton = defaultSelectedButton,
                DefaultButtonClickedHandler = defaultButtonClickedHandler,
                InlineElements = inlineElements,
            };
            return messageDialog.ShowDialogAsync(header, content, options);
        }

        /// <summary>
        /// Blocks until the dialog closes. ShowMessageDialog sets dialog properties directly, so
        /// this must be called on the dialog's dispatcher thread.
        /// </summary>
        public static MessageDialogDefaultButton ShowDialog(this MessageDialog messageDialog,
            string header = null, string content = null, MessageDialogOptions options = null)
        {
            messageDialog = messageDialog ?? FindMessageDialog();
            ShowMessageDialog(messageDialog, header, content, options);
            // false selects the dispatcher-pumping wait, because this thread owns the dialog and
            // would otherwise freeze it while looping.
            WaitWhileMessageDialogIsOpen(messageDialog, false);

            // according to semantics, remove registered defaultButtonClickedHandler (if not null)
            if (options?.DefaultButtonClickedHandler != null)
            {
                // Unsubscribing after close keeps a handler passed for this showing from also
                // firing on later showings of the same dialog.
                messageDialog.DefaultButtonClicked -= options.DefaultButtonClickedHandler;
            }

            return messageDialog.DialogResult;
        }

        /// <summary>
        /// Must also start on the dialog's thread, since ShowMessageDialog runs synchronously
        /// before the first await.
        /// </summary>
        public static async Task<MessageDialogDefaultButton> ShowDialogAsync(this MessageDialog messageDialog,
            string header = null, string content = null, MessageDialogOptions options = null)
        {
            messageDialog = messageDialog ?? FindMessageDialog();
            ShowMessageDialog(messageDialog, header, content, options);
            // The polling loop runs on a thread-pool thread so the UI thread stays free.
            // ConfigureAwait(true) resumes on the caller's context, so the handler removal and the
            // DialogResult read below run back on the dialog's thread.
            await Task.Run(() => WaitWhileMessageDialogIsOpen(messageDialog, true)).ConfigureAwait(true);

            // according to semantics, remove registered defaultButtonClickedHandler (if not null)
            if (options?.DefaultButtonClickedHandler != null)
            {
                messageDialog.DefaultButtonClicked -= options.DefaultButtonClickedHandler;
            }

            return messageDialog.DialogResult;
        }

        /* PRIVATE */
        /* PRIVATE - Static Methods */
        private static void ShowMessageDialog(MessageDialog messageDialog, string header, string content,
            MessageDialogOptions options)
        {
            // A missing options object acts like one with every property unset: header, brushes
            // and buttons fall back to the captured originals, and the selected button becomes
            // null.
            if (options == null)
                options = new MessageDialogOptions();

            var headerBrushes = new Tuple<Brush, Brush>(options.HeaderForegroundBrush, options.HeaderBackgroundBrush);
            var contentBrushes = new Tuple<Brush, Brush>(options.ContentForegroundBrush, options.ContentBackgroundBrush);
            var defaultButtons = options.DefaultButtons;
            var defaultSelectedButton = options.DefaultSelectedButton;
            var defaultButtonClickedHandler = options.DefaultButtonClickedHandler;
            var inlineElements = options.InlineElements;

            // Reached after options are read but before any dialog or static state is changed.
            if (messageDialog == null)
                throw new Exception("No MessageDialog control found in visual tree.");

            ICollection<IInputElement> customFocusableInputElements;

            // Width and MaxWidth change only when given, so sizes set by an earlier call otherwise
            // stay on the dialog.
            if (options.Width.HasValue)
                messageDialog.Width = options.Width.Value;

            if (options.MaxWidth.HasValue)
                messageDialog.MaxWidth = options.MaxWidth.Value;
            
            // if message dialog currently open -> close it
            if (messageDialog.IsOpen)
                messageDialog.IsOpen = false;

            // initialize static fields with original values (needed for reset below)
            if (initialHeaderBrushes == null)
            {
                // Each original is captured only while its field is still null, that is at the
                // first show. The captures must come before the apply step below, which overwrites
                // these dialog properties.
                initialHeaderBrushes = new Tuple<Brush, Brush>(messageDialog.HeaderForeground, messageDialog.HeaderBackground);
            }
            if (initialContentBrushes == null)
            {
                initialContentBrushes = new Tuple<Brush, Brush>(messageDialog.Foreground, messageDialog.Background);
            }
            if (initialHeaderAndContent == null)
            {
                // Stores the dialog's own header and content, before any call changes them, as
                // the fallback header and content.
                initialHeaderAndContent = new Tuple<string, string>(messageDialog.Header as string, messageDialog.Content as string);
            }
            if (initialDefaultButtons == null)
            {
                // Captured even when this call passes its own DefaultButtons, so a later call
                // without buttons gets the dialog's original set, not this call's.
                initialDefaultButtons = messageDialog.DefaultButtons;
            }

            // apply values to message dialog properties
            headerBrushes = headerBrushes ?? initialHeaderBrushes;
            // Brushes fall back one by one: a red HeaderForegroundBrush with a null
            // HeaderBackgroundBrush gives red header text on the original header background.
            messageDialog.HeaderForeground = headerBrushes.Item1 ?? initialHeaderBrushes.Item1;
            messageDialog.HeaderBackground = headerBrushes.Item2 ?? initialHeaderBrushes.Item2;
            contentBrushes = contentBrushes ?? initialContentBrushes;
            messageDialog.Foreground = contentBrushes.Item1 ?? initialContentBrushes.Item1;
            messageDialog.Background = contentBrushes.Item2 ?? initialContentBrushes.Item2;
            // Only null triggers the fallback to the captured header and content.
            messageDialog.Header = header ?? initialHeaderAndContent.Item1;
            // The content string is parsed for [inline:] and [format:] tokens, and the focusable
            // controls found in its inline elements are handed to the dialog on the next line.
            messageDialog.Content = PrepareContent(content ?? initialHeaderAndContent.Item2, options.WrapLongLines, inlineElements, out customFocusableInputElements);
            messageDialog.CustomFocusableInputElements = customFocusableInputElements;
            messageDialog.DefaultButtons = defaultButtons ?? initialDefaultButtons.Value;
            // Assigned as given, so a null value clears a selection left by an earlier call.
            messageDialog.DefaultSelectedButton = defaultSelectedButton;
            // Subscribed here and unsubscribed by the public ShowDialog methods once the dialog
            // has closed.
            if (defaultButtonClickedHandler != null)
                messageDialog.DefaultButtonClicked += defaultButtonClickedHandler;

            // finally show the message dialog
            messageDialog.IsOpen = true;
        }

        /// <summary>
        /// Builds a TextBlock from the content string: a single Text when no token is found,
        /// otherwise inlines alternating literal text and token output. focusableInputElements gets
        /// the focusable controls of embedded UIElements and stays empty for null or plain content.
        /// </summary>
        private static object PrepareContent(string stringContent, bool wrapLongLines, MessageInlineElements inlineElements,
            out ICollection<IInputElement> focusableInputElements)
        {
            // description of string content:
            // [inline:name] places the element registered under name, e.g. a string, an Inline (Hyperlink) or a UIElement (CheckBox)
            // [format:biu:color]formatted text[/format] or short [f:biu:color]formatted text[/f], where biu (case-insensitive, optional and composable): b-bold, i-italic, u-underlined; color is optional
            //        example: [format:bu:#FFFF0000]redBolded[/format] bold underlined text in red

            focusableInputElements = new List<IInputElement>();

            // no string content -> return it as is, it might be an arbitrary object dedicated for display
            if (stringContent == null)
                return stringContent;
            
            // The first alternative matches [inline:name]. The second matches [f:...]...[/f] or
            // [format:...]...[/format], with lazy content that ends at the first closing tag, so
            // format tokens do not nest. For [f:bu:#FFFF0000]red[/f], format lazily stops at bu
            // and color takes #FFFF0000. Singleline lets content span line breaks.
            var matches = Regex.Matches(stringContent, @"\[(?<token>inline):(?<name>.+?)\]|\[(?<token>f(ormat)?):(?<format>.*?)(:(?<color>.+?))?\](?<content>.+?)\[/f(ormat)?\]",
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.ExplicitCapture);
            var messageTextBlock = new TextBlock{ TextWrapping = wrapLongLines ? TextWrapping.Wrap : TextWrapping.NoWrap};
            // regular output - no special message formatting in use
            if (matches.Count == 0)
            {
                messageTextBlock.Text = stringContent;
                return messageTextBlock;
            }

            // Marks the end of the last consumed match. Example: "Hi [f:b]x[/f]!" adds "Hi ", then
            // a bold x, then "!" from the tail after the loop.
            int lastParsedIndex = 0;
            foreach (var match in matches.OfType<Match>())
            {
                // anything prepending special token add literally
                if (match.Index > lastParsedIndex)
                {
                    var realStringPart = stringContent.Substring(lastParsedIndex, match.Index - lastParsedIndex);
                    messageTextBlock.Inlines.Add(realStringPart);
                }

                // now analyse special token
                var token = match.Groups["token"].Value.ToLower();
                switch (token)
                {
                    case "inline":
                    {
                        var elementName = match.Groups["name"].Value;
                        // Names are looked up exactly and case-sensitively. An unregistered name,
                        // or no element set at all, yields a [missing element ...] placeholder in
                        // the text.
                        if (inlineElements != null && inlineElements.TryGet(elementName, out var element, out var baselineAlignment))
                        {
                            if (element == null)
                                messageTextBlock.Inlines.Add($"[element {elementName} is null]");
                            else
                            {
                                switch (element)
                                {
                                    // A registered string is inserted as plain text and is not
                                    // scanned for further tokens.
                                    case string str:
                                        {
                                            messageTextBlock.Inlines.Add(str);
                                            break;
                                        }
                                    case Inline inline:
                                        {
                                            messageTextBlock.Inlines.Add(inline);

                                            break;
                                        }
                                    case UIElement uiElement:
                                        {
                                            // if alignment not given as parameter, try using its VerticalAlignment property
                                            if (!baselineAlignment.HasValue && uiElement is FrameworkElement frameworkElement)
                                            {
                                                // With no alignment given at registration,
                                                // VerticalAlignment decides: Top and Bottom map to
                                                // the matching baseline alignment, and anything
                                                // else, such as Stretch or Center, maps to Center.
                                                switch (frameworkElement.VerticalAlignment)
                                                {
                                                    case VerticalAlignment.Top:
                                                        baselineAlignment = BaselineAlignment.Top;
                                                        break;
                                                    case VerticalAlignment.Bottom:
                                                        baselineAlignment = BaselineAlignment.Bottom;
                                                        break;
                                                    default:
                                                        baselineAlignment = BaselineAlignment.Center;
                                                        break;
                                                }
                                            }

                                            // A UIElement has to be wrapped in an
                                            // InlineUIContainer to sit in the TextBlock's inline
                                            // flow. Center is the fallback for a
                                            // non-FrameworkElement registered without an
                                            // alignment.
                                            var inlineUiElementContainer = new InlineUIContainer(uiElement) { BaselineAlignment = baselineAlignment ?? BaselineAlignment.Center };
                                            messageTextBlock.Inlines.Add(inlineUiElementContainer);
                                            // focusing control contained within Inline element:
                                            // https://stackoverflow.com/questions/5628346/how-to-set-focus-on-control-that-has-been-added-to-inline-collection-of-textbloc
                                            foreach (var keyboardFocusableInputElement in GetKeyboardFocusableInputElementsFrom(uiElement))
                                            {
                                                focusableInputElements.Add(keyboardFocusableInputElement);
                                            }

                                            break;
                                        }
                                    default:
                                        // Anything other than a string, Inline or UIElement is
                                        // shown as a placeholder naming its runtime type.
                                        messageTextBlock.Inlines.Add($"[Invalid element type of {elementName}: {element.GetType().Name}]");
                                        break;
                                }
                            }
                        }
                        else
                            messageTextBlock.Inlines.Add($"[missing element {elementName}]");
                        break;
                    }
                    case "f":
                    case "format":
                    {
                        // Each of b, i and u counts wherever it appears, so "ub" equals "bu" and
                        // other characters are ignored.
                        var format = match.Groups["format"].Value.ToLower();
                        var colorStr = match.Groups["color"].Success
                            ? match.Groups["color"].Value.ToLower()
                            : "";
                        var content = match.Groups["content"].Value;
                        Color? color = null;
                        // Color names and hex forms such as #FFFF0000 go through WPF's
                        // ColorConverter. A string it cannot parse throws, the exception is
                        // swallowed, and the text is shown uncoloured.
                        if (!string.IsNullOrEmpty(colorStr))
                        {
                            try
                            {
                                if (ColorConverter.ConvertFromString(colorStr) is Color convertedColor)
                                    color = convertedColor;
                            }
                            catch (Exception) { } // ignored
                        }

                        // The brush goes on the innermost Run; Bold, Italic and Underline then
                        // wrap it in that order, leaving Underline outermost.
                        Inline inline = new Run(content);

                        if (color.HasValue)
                        {
                            inline.Foreground = new SolidColorBrush(color.Value);
                        }

                        if (format.Contains("b"))
                            inline = new Bold(inline);
                        if (format.Contains("i"))
                            inline = new Italic(inline);
                        if (format.Contains("u"))
                            inline = new Underline(inline);

                        messageTextBlock.Inlines.Add(inline);
                        break;
                    }
                }

                // Skips past the whole token, so its source text never appears literally.
                lastParsedIndex = match.Index + match.Length;
            }

            // Added even when empty, that is when the last token ends the string.
            var remainingString = stringContent.Substring(lastParsedIndex);
            messageTextBlock.Inlines.Add(remainingString);

            return messageTextBlock;
        }

        /// <summary>
        /// Yields the element itself if it is focusable, then every focusable IInputElement among
        /// its visual descendants in depth-first order.
        /// </summary>
        private static IEnumerable<IInputElement> GetKeyboardFocusableInputElementsFrom(UIElement uiElement)
        {
            if (uiElement.Focusable)
                yield return uiElement;
            foreach (IInputElement visualChild in FindVisualChildren<DependencyObject>(uiElement).OfType<IInputElement>())
            {
                if (visualChild.Focusable)
                    yield return visualChild;
            }
        }

        /// <summary>
        /// Depth-first pre-order walk below depObj, not including depObj itself. Each child is
        /// yielded before its own descendants, and a null start yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child is T item)
                        yield return item;
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                        yield return childOfChild;
                }
            }
        }

        /// <summary>
        /// Polls every 20 ms until the dialog closes. In the blocking path, the Background-priority
        /// Invoke of an empty delegate first lets the dispatcher run queued work of higher
        /// priority, such as input and rendering, so the dialog can be used and closed on this same
        /// thread. That loop stops early once dispatcher shutdown begins.
        /// </summary>
        private static void WaitWhileMessageDialogIsOpen(MessageDialog messageDialog, bool calledAsync)
        {
            while (GetMessageDialogIsOpen(messageDialog))
            {
                if (!calledAsync)
                {
                    if (messageDialog.Dispatcher.HasShutdownStarted || messageDialog.Dispatcher.HasShutdownFinished)
                        break;
                    
                    messageDialog.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
                }
                Thread.Sleep(20);
            }
        }

        private static bool GetMessageDialogIsOpen(MessageDialog messageDialog)
        {
            // On the dialog's thread the property is read directly. From the async path's pool
            // thread it goes through Dispatcher.Invoke, and a TaskCanceledException from that call
            // counts as closed, which ends the waiting loop.
            if (messageDialog.Dispatcher.CheckAccess())
            {
                return messageDialog.IsOpen;
            }
            else
            {
                try
                {
                    return messageDialog.Dispatcher.Invoke(() => messageDialog.IsOpen);
                }
                catch (TaskCanceledException)
                {
                    return false;
                }
            }
        }

        private static MessageDialog FindMessageDialog()
        {
            throw new NotImplementedException("The automatic location of a suitable MessageDialog control is not implemented yet.");
        }

        /// <summary>
        /// Climbs through GetParent while the parent is a UIElement, then searches from that root.
        /// The root's direct children are checked first for a MessageDialog whose Name equals
        /// dialogName, or is empty when dialogName is null. Each child subtree is then searched
        /// recursively with dialogName null, so deeper levels match only unnamed dialogs. Returns
        /// null when nothing matches.
        /// </summary>
        private static MessageDialog FindMessageDialog(DependencyObject uiElement, string dialogName = null, bool rootFound = false)
        {
            if (!rootFound)
            {
                if ((VisualTreeHelper.GetParent(uiElement) is UIElement newUiElement))
                    return FindMessageDialog(newUiElement, dialogName);
                
                return FindMessageDialog(uiElement, dialogName, true);
            }

            var numberOfChildren = VisualTreeHelper.GetChildrenCount(uiElement);
            // first try finding a named suitable MessageDialog
            for (int i = 0; i < numberOfChildren; i++)
            {
                if (!(VisualTreeHelper.GetChild(uiElement, i) is UIElement childElement))
                    continue;
                
                if (childElement is MessageDialog messageDialog)
                {
                    if (messageDialog.Name == (dialogName ?? ""))
                        return messageDialog;
                }
            }

            // then try finding a not-named suitable MessageDialog
            for (int i = 0; i < numberOfChildren; i++)
            {
                var messageDialog = FindMessageDialog(VisualTreeHelper.GetChild(uiElement, i) as UIElement, null, true);
                if (messageDialog != null)
                    return messageDialog;
            }

            return null;
        }
    }
}
