/*
 * Reads a SolidColorBrush's color, giving Transparent when the brush is null.
 */
using System;
using System.Windows.Media;
using Catel.MVVM.Converters;

namespace PLMPerformanceAnalytics.ValueConverters
{
	public class SolidColorBrushToColorConverter : ValueConverterBase<SolidColorBrush, Color>
	{
		protected override object Convert(SolidColorBrush? value, Type targetType, object parameter)
		{
			return value?.Color ?? Colors.Transparent;
		}
	}
}
