// Stand-in for the saved customizations of Infragistics' DataPresenter (Infragistics.Windows.DataPresenter): the
// grid's field widths, positions, visibility and sorted fields written to and read from XML of the form
// <xamDataPresenter><fieldLayouts><fieldLayout key=".."><fields/><sortedFields/><recordFilters/></fieldLayout>
// </fieldLayouts></xamDataPresenter>. The stand-in has no record filters, so that element stays empty.
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

namespace Infragistics.Windows.DataPresenter;

public abstract partial class DataPresenterBase
{
    /// <summary>
    /// The current customizations of every field layout as XML, indented or on one line.
    /// </summary>
    public string SaveCustomizations(bool indent)
    {
        var layouts = new XElement("fieldLayouts");
        foreach (var layout in FieldLayouts)
        {
            var fields = new XElement("fields");
            SaveFields(layout.FieldItems, fields);

            var sortedFields = new XElement("sortedFields",
                layout.SortedFields.Select(x => new XElement("sortedField",
                    new XAttribute("name", x.FieldName ?? ""),
                    new XAttribute("direction", x.Direction),
                    new XAttribute("isGroupBy", x.IsGroupBy))));

            layouts.Add(new XElement("fieldLayout", new XAttribute("key", layout.Key ?? ""),
                fields, sortedFields, new XElement("recordFilters")));
        }

        var document = new XDocument(new XElement("xamDataPresenter", layouts));
        return document.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
    }

    public void LoadCustomizations(string customizations)
    {
        LoadCustomizations(customizations, true, out _, CustomizationType.None);
    }

    /// <summary>
    /// Applies the saved customizations, except the kinds in <paramref name="customizationsToIgnore"/>, to the
    /// field layouts of the same key (else of the same position). Invalid XML throws when
    /// <paramref name="throwOnError"/>, otherwise it is reported in <paramref name="errorMessage"/> and nothing
    /// changes.
    /// </summary>
    public void LoadCustomizations(string customizations, bool throwOnError, out string errorMessage,
        CustomizationType customizationsToIgnore)
    {
        errorMessage = null;
        XDocument document;
        try
        {
            document = XDocument.Parse(customizations);
        }
        catch (Exception ex) when (!throwOnError)
        {
            errorMessage = ex.Message;
            return;
        }

        var savedLayouts = document.Root?.Element("fieldLayouts")?.Elements("fieldLayout").ToList() ?? new List<XElement>();
        for (var i = 0; i < savedLayouts.Count; i++)
        {
            var key = (string)savedLayouts[i].Attribute("key");
            var layout = FieldLayouts.FirstOrDefault(x => x.Key == key) ?? (i < FieldLayouts.Count ? FieldLayouts[i] : null);
            if (layout != null)
            {
                LoadLayout(layout, savedLayouts[i], customizationsToIgnore);
            }
        }
    }

    private static void SaveFields(FieldItemCollection items, XElement fields)
    {
        for (var position = 0; position < items.Count; position++)
        {
            if (items[position] is FieldGroup group)
            {
                SaveFields(group.Children, fields);
                continue;
            }

            var field = (Field)items[position];
            var element = new XElement("field",
                new XAttribute("name", field.Name ?? ""),
                new XAttribute("position", position),
                new XAttribute("visibility", field.Visibility));
            if (field.Width is { } width)
            {
                element.Add(new XAttribute("width", width.Value.ToString(CultureInfo.InvariantCulture)),
                    new XAttribute("widthUnit", width.UnitType));
            }

            fields.Add(element);
        }
    }

    private static void LoadLayout(FieldLayout layout, XElement saved, CustomizationType ignore)
    {
        var savedFields = saved.Element("fields")?.Elements("field")
            .GroupBy(x => (string)x.Attribute("name"))
            .ToDictionary(x => x.Key, x => x.First()) ?? new Dictionary<string, XElement>();

        foreach (var field in layout.Fields)
        {
            if (field.Name == null || !savedFields.TryGetValue(field.Name, out var element))
            {
                continue;
            }

            if (!ignore.HasFlag(CustomizationType.FieldExtent))
            {
                var width = (string)element.Attribute("width");
                field.Width = width == null
                    ? null
                    : new FieldLength(double.Parse(width, CultureInfo.InvariantCulture),
                        Enum.Parse<FieldLengthUnitType>((string)element.Attribute("widthUnit") ?? nameof(FieldLengthUnitType.Pixel)));
            }

            if (!ignore.HasFlag(CustomizationType.FieldPosition) && element.Attribute("visibility") is { } visibility)
            {
                field.Visibility = Enum.Parse<Visibility>(visibility.Value);
            }
        }

        if (!ignore.HasFlag(CustomizationType.FieldPosition))
        {
            ApplyPositions(layout.FieldItems, savedFields);
        }

        if (!ignore.HasFlag(CustomizationType.GroupingAndSorting) && saved.Element("sortedFields") is { } sortedFields)
        {
            layout.SortedFields.Clear();
            foreach (var sortedField in sortedFields.Elements("sortedField"))
            {
                layout.SortedFields.Add(new FieldSortDescription(
                    (string)sortedField.Attribute("name"),
                    Enum.Parse<ListSortDirection>((string)sortedField.Attribute("direction") ?? nameof(ListSortDirection.Ascending)),
                    (bool?)sortedField.Attribute("isGroupBy") ?? false));
            }
        }
    }

    /// <summary>
    /// Orders the items of each level by the fields' saved positions; items without one (groups, new fields) use
    /// their current index.
    /// </summary>
    private static void ApplyPositions(FieldItemCollection items, Dictionary<string, XElement> savedFields)
    {
        int Position(FieldItem item, int index) =>
            item is Field { Name: { } name } && savedFields.TryGetValue(name, out var element) && (int?)element.Attribute("position") is { } position
                ? position
                : index;

        var ordered = items.Select((item, index) => (item, index))
            .OrderBy(x => Position(x.item, x.index))
            .ThenBy(x => x.index)
            .Select(x => x.item)
            .ToList();

        for (var target = 0; target < ordered.Count; target++)
        {
            items.Move(items.IndexOf(ordered[target]), target);
        }

        foreach (var group in items.OfType<FieldGroup>())
        {
            ApplyPositions(group.Children, savedFields);
        }
    }
}
