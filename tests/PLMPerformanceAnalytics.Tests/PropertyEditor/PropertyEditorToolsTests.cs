/*
 * Checks the order PropertySorter gives a small class: properties without PropertyOrder come
 * first, then ascending order values, with ties such as Age and Id, both 1, sorted by name; Name
 * at 2 comes last.
 */
using System.ComponentModel;
using VALSALOR.Tools;
using VALSALOR.Tools.OrderedPropertyGrid;

namespace PLMPerformanceAnalytics.Tests.PropertyEditor;

/// <summary>
/// The non-UI helper the property editor (002) relies on: the property order.
/// </summary>
public class PropertyEditorToolsTests
{
    private class Ordered
    {
        [PropertyOrder(2)] public string Name { get; set; } = "";
        [PropertyOrder(1)] public int Id { get; set; }
        public string Comment { get; set; } = "";
        [PropertyOrder(1)] public int Age { get; set; }
    }

    [Fact]
    public void PropertySorter_orders_by_PropertyOrder_then_name_with_unattributed_first()
    {
        var names = new PropertySorter().GetProperties(new Ordered())!.OfType<PropertyDescriptor>().Select(x => x.Name);

        Assert.Equal(["Comment", "Age", "Id", "Name"], names);
    }
}
