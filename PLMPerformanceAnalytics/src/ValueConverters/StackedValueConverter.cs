/*
 * Runs a value through the Converters collection in order, feeding each output into the next.
 * Child elements in XAML fill that collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using Catel.MVVM.Converters;

namespace PLMPerformanceAnalytics.ValueConverters
{
    [ContentProperty(nameof(Converters))]
    public class StackedValueConverter : ValueConverterBase
    {
        public ObservableCollection<IValueConverter> Converters { get; } = new();

        protected override object? Convert(object? value, Type targetType, object parameter)
        {
            object? result = value;

            foreach (var valueConverter in this.Converters)
            {
                // Every stage receives the final targetType, the same parameter and the current UI
                // culture.
                result = valueConverter.Convert(result, targetType, parameter, CultureInfo.CurrentUICulture);

                // A DoNothing or UnsetValue result ends the chain and is returned as is. An empty
                // collection returns the input unchanged.
                if (result == Binding.DoNothing)
                    break;

                if (result == DependencyProperty.UnsetValue)
                    break;
            }

            return result;
        }
    }
}
