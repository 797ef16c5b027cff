// Stand-in for Catel.MVVM.Converters' ValueConverterBase (object, one and two type parameter forms) and
// ColorToBrushConverter: typed Convert/ConvertBack behind IValueConverter.
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Catel.MVVM.Converters;

/// <summary>
/// A value of another type than TConvert reaches neither Convert nor ConvertBack: the binding gets UnsetValue.
/// Null is handed on as default.
/// </summary>
public abstract class ValueConverterBase<TConvert, TConvertBack> : IValueConverter
{
    public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentUICulture;

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        CurrentCulture = culture ?? CultureInfo.CurrentUICulture;
        if (value is TConvert typed)
        {
            return Convert(typed, targetType, parameter);
        }

        return value == null ? Convert(default(TConvert), targetType, parameter) : DependencyProperty.UnsetValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        CurrentCulture = culture ?? CultureInfo.CurrentUICulture;
        if (value is TConvertBack typed)
        {
            return ConvertBack(typed, targetType, parameter);
        }

        return value == null ? ConvertBack(default(TConvertBack), targetType, parameter) : DependencyProperty.UnsetValue;
    }

    protected abstract object Convert(TConvert value, Type targetType, object parameter);

    protected virtual object ConvertBack(TConvertBack value, Type targetType, object parameter)
    {
        throw new NotSupportedException($"{GetType().Name} does not convert back.");
    }
}

public abstract class ValueConverterBase<TConvert> : ValueConverterBase<TConvert, object>
{
}

public abstract class ValueConverterBase : ValueConverterBase<object, object>
{
}

/// <summary>
/// Color to a SolidColorBrush of that color; back from a SolidColorBrush to its color.
/// </summary>
public class ColorToBrushConverter : ValueConverterBase<Color, SolidColorBrush>
{
    protected override object Convert(Color value, Type targetType, object parameter)
    {
        return new SolidColorBrush(value);
    }

    protected override object ConvertBack(SolidColorBrush value, Type targetType, object parameter)
    {
        return value?.Color ?? DependencyProperty.UnsetValue;
    }
}
