using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;

namespace PLMPerformanceAnalytics.Behaviors;

/// <summary>
/// Spins only the part of a date/time editor's value under the caret (day, month, year, hour, minute, second)
/// with the Up/Down keys or the mouse wheel. With wrap-around a part runs from its last value to its first
/// without changing the other parts (31 → 1 of the same month), else the change carries over (31 → 1 of the
/// next month). The editor's text is read in the current culture's short date and short time pattern, as the
/// mask "{date} {time}" shows it.
/// </summary>
public static class XamDateTimeSelectiveSpinBehavior
{
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(XamDateTimeSelectiveSpinBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

    public static readonly DependencyProperty WrapAroundProperty = DependencyProperty.RegisterAttached(
        "WrapAround", typeof(bool), typeof(XamDateTimeSelectiveSpinBehavior), new PropertyMetadata(false));

    private static bool GetWrapAround(DependencyObject d) => (bool)d.GetValue(WrapAroundProperty);

    /// <summary>
    /// An editor style for date/time grid fields that turns the selective spinning on.
    /// </summary>
    public static Style GetAsStyle(bool wrapAround)
    {
        var style = new Style(typeof(XamDateTimeEditor));
        style.Setters.Add(new Setter(IsEnabledProperty, true));
        style.Setters.Add(new Setter(WrapAroundProperty, wrapAround));
        style.Setters.Add(new Setter(XamMaskedEditor.SpinWrapProperty, wrapAround));
        style.Seal();
        return style;
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ValueEditor editor) return;
        editor.PreviewKeyDown -= OnPreviewKeyDown;
        editor.PreviewMouseWheel -= OnPreviewMouseWheel;
        if ((bool)e.NewValue)
        {
            editor.PreviewKeyDown += OnPreviewKeyDown;
            editor.PreviewMouseWheel += OnPreviewMouseWheel;
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key is Key.Up or Key.Down)
            e.Handled = Spin((ValueEditor)sender, e.OriginalSource, e.Key == Key.Up ? 1 : -1);
    }

    private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        e.Handled = Spin((ValueEditor)sender, e.OriginalSource, Math.Sign(e.Delta));
    }

    private static bool Spin(ValueEditor editor, object originalSource, int steps)
    {
        // Only an editor being edited spins; elsewhere the wheel keeps scrolling.
        if (steps == 0 || !editor.IsKeyboardFocusWithin || editor.Value is not DateTime value) return false;
        int caretIndex = originalSource is TextBox textBox ? textBox.CaretIndex : -1;
        char part = GetPartAt(value, caretIndex, CultureInfo.CurrentCulture);
        editor.Value = Spin(value, part, steps, GetWrapAround(editor));
        return true;
    }

    /// <summary>
    /// The format letter (d, M, y, H, m, s) of the part at <paramref name="caretIndex"/> in the text of
    /// <paramref name="value"/>; minutes when the caret is unknown.
    /// </summary>
    private static char GetPartAt(DateTime value, int caretIndex, CultureInfo culture)
    {
        if (caretIndex < 0) return 'm';
        string pattern = culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern;
        int position = 0;
        char lastPart = 'm';
        for (int i = 0; i < pattern.Length;)
        {
            char c = pattern[i];
            int run = 1;
            while (i + run < pattern.Length && pattern[i + run] == c) run++;
            string token = pattern.Substring(i, run);
            string text = char.IsLetter(c)
                ? value.ToString(run == 1 ? "%" + token : token, culture)
                : token;
            char? part = char.ToLowerInvariant(c) switch
            {
                'd' => 'd', 'y' => 'y', 'h' => 'H', 's' => 's',
                'm' => c == 'M' ? 'M' : 'm',
                _ => null,
            };
            if (part is char p)
            {
                lastPart = p;
                if (caretIndex <= position + text.Length) return p;
            }
            position += text.Length;
            i += run;
        }
        return lastPart;
    }

    private static DateTime Spin(DateTime value, char part, int steps, bool wrapAround)
    {
        if (!wrapAround)
        {
            return part switch
            {
                'd' => value.AddDays(steps),
                'M' => value.AddMonths(steps),
                'y' => value.AddYears(steps),
                'H' => value.AddHours(steps),
                's' => value.AddSeconds(steps),
                _ => value.AddMinutes(steps),
            };
        }

        static int Wrap(int current, int steps, int first, int count) => first + (((current - first + steps) % count) + count) % count;
        int year = value.Year, month = value.Month, day = value.Day, hour = value.Hour, minute = value.Minute, second = value.Second;
        switch (part)
        {
            case 'd': day = Wrap(day, steps, 1, DateTime.DaysInMonth(year, month)); break;
            case 'M': month = Wrap(month, steps, 1, 12); break;
            case 'y': year = Math.Clamp(year + steps, 1, 9999); break;
            case 'H': hour = Wrap(hour, steps, 0, 24); break;
            case 's': second = Wrap(second, steps, 0, 60); break;
            default: minute = Wrap(minute, steps, 0, 60); break;
        }
        day = Math.Min(day, DateTime.DaysInMonth(year, month));
        return new DateTime(year, month, day, hour, minute, second, value.Millisecond, value.Kind);
    }
}
