/*
 * Holds the grid column preferences as one object. Its column entries are get-only and marked for
 * populating, so System.Text.Json deserialization fills the existing GridFieldPreferences in place
 * instead of replacing them. Entries absent from the stored JSON keep the defaults set by the
 * initializers. PropertyOrder and Category arrange the entries in the property editor under two
 * categories, and SaveAsync writes the whole object through a session context's settings.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using PLMPerformanceAnalytics.Data;
using VALSALOR.Tools.OrderedPropertyGrid;

namespace PLMPerformanceAnalytics.ViewModels;

/// <summary>
/// Labels, tooltips and widths of the statistics and metric series grid columns, edited in the property editor
/// and stored in the settings table. The column settings are filled into the existing instances on load, so
/// their defaults stay those given here.
/// </summary>
public class MetricStatisticsGridPreferences
{
    /// <summary>
    /// Shared by both KPI entries so they appear under one category in the property editor.
    /// </summary>
    private const string KeyPerformanceIndexCategory = "Key performance index";
    private const string GroupingCategory = "Grouping categories";

    /// <summary>
    /// PropertyOrder values rise in steps of ten from 10 to 120 and set the editor's order within
    /// and across the two categories.
    /// </summary>
    [PropertyOrder(10)]
    [Category(KeyPerformanceIndexCategory)]
    [DisplayName("Warning threshold")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences KeyPerformanceIndex_WRN { get; } = new("KPI Warning", "Values at or above this threshold are shown as warning.", 80);

    [PropertyOrder(20)]
    [Category(KeyPerformanceIndexCategory)]
    [DisplayName("Error threshold")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences KeyPerformanceIndex_ERR { get; } = new("KPI Error", "Values at or above this threshold are shown as error.", 80);

    /// <summary>
    /// A plain settable string, so loading simply replaces it. It is the one entry here with its
    /// own Description attribute.
    /// </summary>
    [PropertyOrder(30)]
    [Category(GroupingCategory)]
    [DisplayName("Grouping categories label")]
    [Description("The label of the column group which holds the grouping categories.")]
    public string MetricSeriesGroupingCategoriesFieldGroupLabel { get; set; } = "Grouping Categories";

    /// <summary>
    /// The target site, the five location levels and the three custom categories all follow one
    /// pattern with default width 100. A further grouping column needs the same Populate attribute
    /// and a get-only, initialised instance to keep its defaults on load.
    /// </summary>
    [PropertyOrder(40)]
    [Category(GroupingCategory)]
    [DisplayName("Target site")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByTargetSite { get; } = new("Target Site", "The site the measurement targets.", 100);

    [PropertyOrder(50)]
    [Category(GroupingCategory)]
    [DisplayName("Location 1")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByLocation1 { get; } = new("Location 1", "First location level of the measurement.", 100);

    [PropertyOrder(60)]
    [Category(GroupingCategory)]
    [DisplayName("Location 2")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByLocation2 { get; } = new("Location 2", "Second location level of the measurement.", 100);

    [PropertyOrder(70)]
    [Category(GroupingCategory)]
    [DisplayName("Location 3")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByLocation3 { get; } = new("Location 3", "Third location level of the measurement.", 100);

    [PropertyOrder(80)]
    [Category(GroupingCategory)]
    [DisplayName("Location 4")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByLocation4 { get; } = new("Location 4", "Fourth location level of the measurement.", 100);

    [PropertyOrder(90)]
    [Category(GroupingCategory)]
    [DisplayName("Location 5")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByLocation5 { get; } = new("Location 5", "Fifth location level of the measurement.", 100);

    [PropertyOrder(100)]
    [Category(GroupingCategory)]
    [DisplayName("Custom 1")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByCustom1 { get; } = new("Custom 1", "First custom grouping category.", 100);

    [PropertyOrder(110)]
    [Category(GroupingCategory)]
    [DisplayName("Custom 2")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByCustom2 { get; } = new("Custom 2", "Second custom grouping category.", 100);

    [PropertyOrder(120)]
    [Category(GroupingCategory)]
    [DisplayName("Custom 3")]
    [JsonObjectCreationHandling(JsonObjectCreationHandling.Populate)]
    public GridFieldPreferences GroupByCustom3 { get; } = new("Custom 3", "Third custom grouping category.", 100);

    /// <summary>
    /// Stores these preferences in the settings table.
    /// </summary>
    public async Task<bool> SaveAsync()
    {
        // Awaiting the result keeps the using scope open until Save has finished. Returning the
        // task directly would dispose the context while saving is still running. The result of
        // Save is passed on unchanged.
        using var context = Session.GetContext();
        return await context.Settings.Save(this);
    }
}
