/*
 * Colors an import entry by whether an existing configuration entity of the same type already uses
 * the bound name. A match yields the IsExistingColor brush and anything else the IsMissingColor
 * brush. It requires exactly two bound values, the entity view model and the name, and returns
 * UnsetValue when either has the wrong type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.ValueConverters;

internal class ConfigImportEntityViewModelToEntityExistsBrushConverter : IMultiValueConverter
{
    public System.Windows.Media.Color IsExistingColor { get; set; } = System.Windows.Media.Colors.LightSalmon;
    public System.Windows.Media.Color IsMissingColor { get; set; } = System.Windows.Media.Colors.MediumSeaGreen;
    private System.Windows.Media.Brush? isExistingBrush;
    private System.Windows.Media.Brush? isMissingBrush;

    public object Convert(object?[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values.Length != 2)
            throw new ArgumentOutOfRangeException("Need two arguments.");

        if (values[0] is not ConfigImportEntityViewModel configEntity)
            return DependencyProperty.UnsetValue;

        if (values[1] is not string name)
            return DependencyProperty.UnsetValue;

        // Only entities whose runtime type equals that of the imported item's Item1 are compared.
        // Names must match exactly, including case.
        if (configEntity.ExistingConfigEntities.Where(x => x.GetType() == configEntity.Item.Item1.GetType()).Select(x => x.DisplayName).Contains(name))
            return this.GetBrush(this.IsExistingColor, ref this.isExistingBrush);
        
        
        return this.GetBrush(this.IsMissingColor, ref this.isMissingBrush);
    }

    public object[] ConvertBack(object? value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Builds and freezes the brush on the first request and stores it in the passed field, so
    /// later calls return that same instance.
    /// </summary>
    private Brush GetBrush(Color color, ref System.Windows.Media.Brush? brushField)
    {
        if (brushField == null)
        {
            brushField = new SolidColorBrush(color);
            brushField.Freeze();
        }
        
        return brushField;
    }
}
