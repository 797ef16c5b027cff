/*
 * Holds the main view's remembered user choices as a record, built from a MainViewModel by
 * FromMainViewModel and read from or written to a session's settings store. Each load and save
 * opens its own context and disposes it when the method returns. The load methods pass a
 * placeholder marked by the private IsNullInstance flag as the default, so whether stored settings
 * existed is known by whether that mark comes back. The synchronous methods block on the same
 * store calls that the async ones await.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

using Infragistics.Controls.Charts;

using Nito.AsyncEx.Synchronous;

using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;

using TimeZoneInfoSource = PLMPerformanceAnalytics.Model.TimeZoneInfoSource;

namespace PLMPerformanceAnalytics.ViewModels;

public record MainViewPreferences
{
    public Guid? MeasurementProfileId { get; set; }
    public int ViewTimeZoneIndex { get; set; }
    public bool YAxisMaximumValueAutoRange { get; set; }
    public ChartViewMetricsAggregationMode SelectedAggregationMode { get; set; }
    public bool ShowPerformanceStandardDeviationRangeArea { get; set; }
    public bool ShowPingStandardDeviationRangeArea { get; set; }

    /// <summary>
    /// The trend line type is persisted as this enum-name text, because both JSON serializers skip
    /// the TrendLineType property below.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string TrendLineTypeAsString { get; set; } = "";

    [Newtonsoft.Json.JsonIgnore]
    [JsonIgnore]
    public TrendLineType TrendLineType
    {
        get
        {
            // Text that is empty or not a TrendLineType name reads back as the enum's default
            // instead of throwing.
            return Enum.TryParse(TrendLineTypeAsString, out TrendLineType trendLineType)
                ? trendLineType
                : default;
        }
        set
        {
            TrendLineTypeAsString = value.ToString();
        }
    }

    public int TrendLineAveragingPeriod { get; set; }
    public bool ShowTrendLinesWithoutMetrics { get; set; }
    public Guid? ResultValueSpecificationIdForAveragesChartData { get; set; }

    /// <summary>
    /// Set only on the placeholders created in TryLoad and TryLoadAsync, so a result still carrying
    /// true is that default and not stored settings.
    /// </summary>
    private bool IsNullInstance { get; init; }

    public static bool TryLoad([MaybeNullWhen(false)] out MainViewPreferences mainViewPreferences)
    {
        using var context = Session.GetContext();

        var defaultValue = new MainViewPreferences()
        {
            IsNullInstance = true
        };

        // WaitAndUnwrapException blocks the calling thread and rethrows the task's own exception
        // instead of an AggregateException.
        mainViewPreferences = context.Settings
            .Get(SettingsOptions.Synchronously(), defaultValue)
            .WaitAndUnwrapException();

        return !mainViewPreferences.IsNullInstance;
    }

    public static async Task<(bool AnyFound, MainViewPreferences MainViewPreferences)> TryLoadAsync()
    {
        using var context = Session.GetContext();

        var defaultValue = new MainViewPreferences()
        {
            IsNullInstance = true
        };

        var mainViewPreferences = await context.Settings.Get(SettingsOptions.Async(), defaultValue);
        return (!mainViewPreferences.IsNullInstance, mainViewPreferences);
    }

    public void Save()
    {
        using var context = Session.GetContext();

        context.Settings.Save(
                setting: this,
                SettingsOptions.Synchronously())
            .WaitAndUnwrapException();
    }

    public async Task SaveAsync()
    {
        using var context = Session.GetContext();

        await context.Settings.Save(
            setting: this,
            SettingsOptions.Async());
    }

    /// <summary>
    /// MeasurementProfile and the averages-chart specification may be null and then give null ids,
    /// but ContentViewModel and its TrendLineStatus must be non-null here.
    /// </summary>
    public static MainViewPreferences FromMainViewModel(MainViewModel mainViewModel)
    {
        return new MainViewPreferences()
        {
            MeasurementProfileId = mainViewModel.MeasurementProfile?.Id,
            ViewTimeZoneIndex = TimeZoneInfoSource.FindTimeZoneIndex(mainViewModel.ViewTimeZone),
            YAxisMaximumValueAutoRange = mainViewModel.YAxisMaximumValueAutoRange,
            SelectedAggregationMode = mainViewModel.SelectedAggregationMode,
            ShowPerformanceStandardDeviationRangeArea = mainViewModel.ShowPerformanceStandardDeviationRangeArea,
            ShowPingStandardDeviationRangeArea = mainViewModel.ShowPingStandardDeviationRangeArea,
            TrendLineType = mainViewModel.ContentViewModel.TrendLineStatus.TrendLineType,
            TrendLineAveragingPeriod = mainViewModel.ContentViewModel.TrendLineStatus.AveragingPeriod,
            ShowTrendLinesWithoutMetrics = mainViewModel.ContentViewModel.TrendLineStatus.ShowTrendLinesWithoutMetrics,
            ResultValueSpecificationIdForAveragesChartData = mainViewModel.ContentViewModel.SelectedResultValueSpecificationForAveragesChartData?.Id
        };
    }
}
