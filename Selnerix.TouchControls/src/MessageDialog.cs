using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace Selnerix.TouchControls
{
    /// <summary>
    /// A message overlay: a coloured header, the content and a row with the default buttons. Placed over a
    /// window's content it covers that content while open; GetPopupWindow gives one that shows in its own
    /// borderless window instead. Clicking a default button sets DialogResult, raises DefaultButtonClicked and
    /// closes the dialog.
    /// </summary>
    public class MessageDialog : HeaderedContentControl
    {
        /* PUBLIC */
        /* PUBLIC - Static Attributes */
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(MessageDialog),
                new FrameworkPropertyMetadata(false, (d, e) => ((MessageDialog)d).OnIsOpenChanged((bool)e.NewValue)));

        public static readonly DependencyProperty HeaderForegroundProperty =
            DependencyProperty.Register(nameof(HeaderForeground), typeof(Brush), typeof(MessageDialog),
                new FrameworkPropertyMetadata(Brushes.White));

        public static readonly DependencyProperty HeaderBackgroundProperty =
            DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(MessageDialog),
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromRgb(0x2B, 0x57, 0x9A))));

        /// <summary>
        /// Covers the window's content while the in-window dialog is open; the popup kind has none.
        /// </summary>
        public static readonly DependencyProperty OverlayBrushProperty =
            DependencyProperty.Register(nameof(OverlayBrush), typeof(Brush), typeof(MessageDialog),
                new FrameworkPropertyMetadata(new SolidColorBrush(Color.FromArgb(0x7F, 0, 0, 0))));

        public static readonly DependencyProperty DefaultButtonsProperty =
            DependencyProperty.Register(nameof(DefaultButtons), typeof(MessageDialogDefaultButtons), typeof(MessageDialog),
                new FrameworkPropertyMetadata(MessageDialogDefaultButtons.Ok, (d, e) => ((MessageDialog)d).UpdateDisplayedButtons()));

        public static readonly DependencyProperty DefaultSelectedButtonProperty =
            DependencyProperty.Register(nameof(DefaultSelectedButton), typeof(MessageDialogDefaultButton?), typeof(MessageDialog),
                new FrameworkPropertyMetadata(null));

        /* PUBLIC - Events */
        public event EventHandler<DefaultButtonClickedEventArgs> DefaultButtonClicked;

        /* PUBLIC - Constructors */
        static MessageDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageDialog), new FrameworkPropertyMetadata(typeof(MessageDialog)));
            // Defaults rather than style setters, so the brushes the extensions capture on first use are set
            // before the template is applied.
            BackgroundProperty.OverrideMetadata(typeof(MessageDialog), new FrameworkPropertyMetadata(Brushes.White));
            FocusableProperty.OverrideMetadata(typeof(MessageDialog), new FrameworkPropertyMetadata(false));
        }

        public MessageDialog()
        {
            // Closed until IsOpen is set.
            Visibility = Visibility.Collapsed;
            DisplayedButtons = new ReadOnlyObservableCollection<ButtonBase>(displayedButtons);
            foreach (var buttonType in new[] { MessageDialogDefaultButton.Ok, MessageDialogDefaultButton.Yes, MessageDialogDefaultButton.No, MessageDialogDefaultButton.Close, MessageDialogDefaultButton.Cancel })
            {
                var button = new Button
                {
                    Content = GetButtonText(buttonType),
                    MinWidth = 80,
                    Margin = new Thickness(4),
                    Padding = new Thickness(10, 4, 10, 4),
                    Tag = buttonType,
                };
                button.Click += (s, e) => OnDefaultButtonClick(buttonType);
                defaultButtons.Add(buttonType, button);
            }
            UpdateDisplayedButtons();
        }

        /* PUBLIC - Properties */
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Brush HeaderForeground
        {
            get { return (Brush)GetValue(HeaderForegroundProperty); }
            set { SetValue(HeaderForegroundProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public Brush OverlayBrush
        {
            get { return (Brush)GetValue(OverlayBrushProperty); }
            set { SetValue(OverlayBrushProperty, value); }
        }

        public MessageDialogDefaultButtons DefaultButtons
        {
            get { return (MessageDialogDefaultButtons)GetValue(DefaultButtonsProperty); }
            set { SetValue(DefaultButtonsProperty, value); }
        }

        /// <summary>
        /// The button that gets the keyboard focus on opening; null focuses the first focusable inline element,
        /// else the first button.
        /// </summary>
        public MessageDialogDefaultButton? DefaultSelectedButton
        {
            get { return (MessageDialogDefaultButton?)GetValue(DefaultSelectedButtonProperty); }
            set { SetValue(DefaultSelectedButtonProperty, value); }
        }

        /// <summary>
        /// The default buttons of DefaultButtons, as the template shows them.
        /// </summary>
        public ReadOnlyObservableCollection<ButtonBase> DisplayedButtons { get; }

        /// <summary>
        /// Controls inside the content that can take the keyboard focus (e.g. a CheckBox placed by an inline
        /// element).
        /// </summary>
        public ICollection<IInputElement> CustomFocusableInputElements { get; set; } = new List<IInputElement>();

        /// <summary>
        /// The button that closed the dialog last; Custom while open, or when an outside IsOpen = false closed it.
        /// </summary>
        public MessageDialogDefaultButton DialogResult { get; private set; }

        /* PUBLIC - Static Methods */
        /// <summary>
        /// A dialog shown in its own top-most window without owner.
        /// </summary>
        public static MessageDialog GetPopupWindow()
        {
            return GetPopupWindow(IntPtr.Zero);
        }

        /// <summary>
        /// A dialog shown in its own window, centred on and owned by the window with the given handle.
        /// </summary>
        public static MessageDialog GetPopupWindow(IntPtr ownerWindowHandle)
        {
            return new MessageDialog
            {
                isPopup = true,
                popupOwnerHandle = ownerWindowHandle,
                OverlayBrush = null,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
            };
        }

        /* PRIVATE */
        /* PRIVATE - Attributes */
        private readonly Dictionary<MessageDialogDefaultButton, Button> defaultButtons = new Dictionary<MessageDialogDefaultButton, Button>();
        private readonly ObservableCollection<ButtonBase> displayedButtons = new ObservableCollection<ButtonBase>();
        private bool isPopup;
        private IntPtr popupOwnerHandle;
        private Window popupWindow;

        /* PRIVATE - Methods */
        private static string GetButtonText(MessageDialogDefaultButton buttonType)
        {
            switch (buttonType)
            {
                case MessageDialogDefaultButton.Ok: return "OK";
                case MessageDialogDefaultButton.Close: return "Close";
                case MessageDialogDefaultButton.Cancel: return "Cancel";
                case MessageDialogDefaultButton.Yes: return "Yes";
                case MessageDialogDefaultButton.No: return "No";
                default: return buttonType.ToString();
            }
        }

        /// <summary>
        /// The buttons of a set, in display order; the last one is the one Escape presses.
        /// </summary>
        private static MessageDialogDefaultButton[] GetButtonsOf(MessageDialogDefaultButtons buttons)
        {
            switch (buttons)
            {
                case MessageDialogDefaultButtons.Ok: return new[] { MessageDialogDefaultButton.Ok };
                case MessageDialogDefaultButtons.Close: return new[] { MessageDialogDefaultButton.Close };
                case MessageDialogDefaultButtons.OkCancel: return new[] { MessageDialogDefaultButton.Ok, MessageDialogDefaultButton.Cancel };
                case MessageDialogDefaultButtons.YesNo: return new[] { MessageDialogDefaultButton.Yes, MessageDialogDefaultButton.No };
                case MessageDialogDefaultButtons.YesNoCancel: return new[] { MessageDialogDefaultButton.Yes, MessageDialogDefaultButton.No, MessageDialogDefaultButton.Cancel };
                default: return new MessageDialogDefaultButton[0];
            }
        }

        private void UpdateDisplayedButtons()
        {
            var shownDefaultButtons = GetButtonsOf(DefaultButtons);
            displayedButtons.Clear();

            foreach (var pair in defaultButtons)
                pair.Value.IsCancel = false;

            foreach (var buttonType in shownDefaultButtons)
                displayedButtons.Add(defaultButtons[buttonType]);

            if (shownDefaultButtons.Length > 0)
                defaultButtons[shownDefaultButtons.Last()].IsCancel = true;
        }

        private void OnDefaultButtonClick(MessageDialogDefaultButton buttonType)
        {
            DialogResult = buttonType;
            DefaultButtonClicked?.Invoke(this, new DefaultButtonClickedEventArgs(buttonType));
            IsOpen = false;
        }

        private void OnIsOpenChanged(bool isOpen)
        {
            if (isOpen)
            {
                DialogResult = MessageDialogDefaultButton.Custom;
                Visibility = Visibility.Visible;
                if (isPopup)
                    ShowPopupWindow();

                // Focus after layout, when the buttons and the inline elements are in the visual tree.
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(FocusInitialElement));
            }
            else
            {
                Visibility = Visibility.Collapsed;
                if (popupWindow != null)
                {
                    var window = popupWindow;
                    popupWindow = null;
                    window.Content = null;
                    window.Close();
                }
            }
        }

        private void FocusInitialElement()
        {
            if (!IsOpen)
                return;

            IInputElement target = null;
            if (DefaultSelectedButton.HasValue && defaultButtons.TryGetValue(DefaultSelectedButton.Value, out var selectedButton) && displayedButtons.Contains(selectedButton))
                target = selectedButton;

            target = target ?? CustomFocusableInputElements?.FirstOrDefault(x => x.Focusable) ?? displayedButtons.FirstOrDefault();
            if (target != null)
                Keyboard.Focus(target);
        }

        private void ShowPopupWindow()
        {
            if (popupWindow != null)
                return;

            var window = new Window
            {
                Content = this,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.None,
                MaxHeight = SystemParameters.WorkArea.Height,
                MaxWidth = SystemParameters.WorkArea.Width,
                Title = Header as string ?? "",
                ShowInTaskbar = popupOwnerHandle == IntPtr.Zero,
                Topmost = popupOwnerHandle == IntPtr.Zero,
                WindowStartupLocation = popupOwnerHandle == IntPtr.Zero ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            };
            if (popupOwnerHandle != IntPtr.Zero)
                new WindowInteropHelper(window).Owner = popupOwnerHandle;

            // Closing the window from outside (Alt+F4) counts as the set's dismissing button.
            window.Closing += (s, e) =>
            {
                if (!IsOpen)
                    return;

                var shownDefaultButtons = GetButtonsOf(DefaultButtons);
                DialogResult = shownDefaultButtons.Length > 0 ? shownDefaultButtons.Last() : MessageDialogDefaultButton.Custom;
                popupWindow = null;
                window.Content = null;
                IsOpen = false;
            };

            popupWindow = window;
            window.Show();
            window.Activate();
        }
    }
}
