/*
 * Colors a nested entity reference of an import entry by availability. It returns the
 * IsExistingOrImportedColor brush when an existing entity of the same type has its display name or
 * the bound flag is true, the IsMissingColor brush otherwise, and the IsNotAvailableColor brush
 * when there is no nested entity. It requires exactly four bound values and returns UnsetValue for
 * wrong types. Each brush is created once and frozen.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using PLMPerformanceAnalytics.ViewModels;

namespace PLMPerformanceAnalytics.ValueConverters;

internal class NestedEntityExistsOrWillBeImportedToBrushConverter : IMultiValueConverter
{
    public Color IsExistingOrImportedColor { get; set; } = Colors.LightGreen;
    public Color IsMissingColor { get; set; } = Colors.Red;
    public Color IsNotAvailableColor { get; set; } = Colors.Gray;
    private Brush? IsExistingOrImportedBrush;
    private Brush? IsMissingBrush;
    private Brush? IsNotAvailableBrush;

    public object Convert(object?[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values.Length != 4)
            throw new ArgumentOutOfRangeException("Need four arguments.");

        if (values[0] is not ConfigImportEntityViewModel configEntity)
            return DependencyProperty.UnsetValue;

        // Checked before the type test below, because a null nested entity is the not-available
        // state rather than a binding failure.
        if (values[1] is null)
            return this.GetBrush(this.IsNotAvailableColor, ref this.IsNotAvailableBrush);
        
        if(values[1] is not Model.Configuration.ConfigurationEntity nestedConfigEntity)
            return DependencyProperty.UnsetValue;

        // A non-string third value still ends the conversion with UnsetValue.
        if (values[2] is not string name)
            return DependencyProperty.UnsetValue;

        if(values[3] is not bool isAlreadyAvailable)
            return DependencyProperty.UnsetValue;
        
        var items = configEntity.ExistingConfigEntities.Where(x => x.GetType() == nestedConfigEntity.GetType()).ToArray();
        
        // When isAlreadyAvailable is true the entity counts as present, even if no existing entity
        // has its display name.
        var isExistingOrImported = items.Select(x => x.DisplayName).Contains(nestedConfigEntity.DisplayName) || isAlreadyAvailable;
        
        if (isExistingOrImported)
            return this.GetBrush(this.IsExistingOrImportedColor, ref this.IsExistingOrImportedBrush);
        
        return this.GetBrush(this.IsMissingColor, ref this.IsMissingBrush);
    }

    public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        throw new System.NotImplementedException();
    }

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
