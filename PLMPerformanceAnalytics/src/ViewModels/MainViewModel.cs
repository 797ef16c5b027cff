/*
 * Drives the main analytics window. It holds the selected measurement profile, the view time zone
 * and the displayed period, and turns user commands into metric loads into ContentViewModel.
 * Period changes from SetPeriodOfTime or the events view go through Load. Load works out which UTC
 * ranges ContentViewModel lacks, picks raw or day-aggregated metrics, and loads each series
 * enabled for the profile. When the period ends in the current hour, Load also arms a 30-second
 * timer that appends newer metrics. Profile or time zone changes queue a full reload, which is
 * suppressed while the constructor runs, and the view must call ViewLoadedAndAttached once
 * attached to perform the first load.
 */
namespace PLMPerformanceAnalytics.ViewModels;

#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using Catel.MVVM;
using Valsalor.Library.Extensions.Core;
using Valsalor.Library.Extensions.Wpf.Commanding;
using JFPropertyEditor.Wpf;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Data.Repositories;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Views;

using Infragistics.Windows.DataPresenter;

using Selnerix.TouchControls;

using Nito.AsyncEx;

#endregion

public class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Fixes the day.month.year text format used to parse the fixed test periods below.
    /// </summary>
    private static readonly CultureInfo DeCultureInfo = new("de-DE");
    /// <summary>
    /// True only while the constructor runs; setters consult it to skip the reloads their changes
    /// would otherwise queue.
    /// </summary>
    private readonly bool viewModelIsInitializing;
    private MeasurementProfile? measurementProfile;
    public string? windowTitle;
    private bool yAxisMaximumValueAutoRange;
    private bool showPerformanceStandardDeviationRangeArea;
    private bool showPingStandardDeviationRangeArea;
    /// <summary>
    /// Both stored timestamps carry DateTimeKind.Utc; the Utc properties check this kind on every
    /// read and write.
    /// </summary>
    private DateTime utcFromTimestamp = DateTime.UtcNow.Date;
    private DateTime utcToTimestamp = DateTime.UtcNow.AsEndOfDayDateTime();
    private ICatelCommand? setPeriodOfTimeCommand;
    /// <summary>
    /// Bounds that Load clamps requested UTC ranges to before querying; a request reaching outside
    /// them is cut to this span.
    /// </summary>
    private readonly DateTime validMinUtcDateTime = new DateTime(1754, 1, 1).ToUtcDateTimeKind();
    private readonly DateTime validMaxUtcDateTime = new DateTime(9998, 12, 31).ToUtcDateTimeKind();
    /// <summary>
    /// Sentinel Load uses as from and to of an empty list of missing ranges; both ends equal to it
    /// means there is nothing to load.
    /// </summary>
    private readonly DateTime utcMinDateTime = DateTimeExtensions.MinUtcDateTime;
    /// <summary>
    /// Non-null only while a follow-up load of the current hour is pending; every Load stops it
    /// first.
    /// </summary>
    private DispatcherTimer? autoLoadTimer;
    private AsyncCommand<ChartViewMetricsAggregationMode>? reloadMetricsCommand;
    /// <summary>
    /// Set while ReloadMetrics runs; a reload requested meanwhile is dropped rather than queued.
    /// </summary>
    private bool isReloading;
    private ChartViewMetricsAggregationMode selectedAggregationMode;
    private AsyncCommand? exportConfigToFileCommand;
    private AsyncCommand<object?>? importConfigFromFileCommand;
    private bool isEventsViewVisible;
    private EventsViewModel? eventsViewModel;
    /// <summary>
    /// Never null: starts as a placeholder from the constructor and is later replaced, not cleared.
    /// </summary>
    private CustomMetricsDisplayPresetsViewModel customMetricsDisplayPresetsViewModel;
    private string defaultMetricsStatisticsGridLayoutXml = "";
    private CustomMetricsStatisticsGridLayoutsViewModel customMetricsStatisticsGridLayoutsViewModel;
    private Command? fitChartScaleAndZoomCommand;
    private ICatelCommand? testCommand;
    /// <summary>
    /// Fixed periods used only by TestCommand; each is parsed from day.month.year text with the
    /// German culture.
    /// </summary>
    private readonly PeriodOfTime fiveYears = PeriodOfTime.From("01.01.2017", "31.12.2022", DeCultureInfo);
    private readonly PeriodOfTime year2020 = PeriodOfTime.From("01.01.2020", "31.12.2020", DeCultureInfo);
    private readonly PeriodOfTime july2020 = PeriodOfTime.From("17.04.2022", "17.05.2022", DeCultureInfo);
    private readonly PeriodOfTime july4th2020 = PeriodOfTime.From("04.07.2020", "05.07.2020", DeCultureInfo);
    private readonly PeriodOfTime july4thTo5th2020 = PeriodOfTime.From("04.07.2020", "06.07.2020", DeCultureInfo);
    
    
    /// <summary>
    /// Dispatcher handed in by the view and passed on to ContentViewModel.
    /// </summary>
    private Dispatcher Dispatcher { get; }
    /// <summary>
    /// Points to the most recently constructed instance.
    /// </summary>
    public static MainViewModel? MainInstance { get; private set; }
    public MainViewModel(Dispatcher dispatcher)
    {
        this.Dispatcher = dispatcher;
        MainInstance    = this;
        // Set before any property is assigned, so the setters below load presets and clear content
        // but queue no reload.
        this.viewModelIsInitializing = true;
        
        // Created first because ViewTimeZone reads and writes through it.
        this.ContentViewModel = new ContentViewModel(this.Dispatcher);
        
        // Placeholders must exist before MeasurementProfile is set, because its change handler
        // disposes the current preset view models before loading new ones.
        this.CustomMetricsDisplayPresetsViewModel = CustomPresetsViewModel<CustomMetricsDisplayPresetsViewModel, CustomMetricsDisplayPreset>.GetDummyInstance();
        this.CustomMetricsStatisticsGridLayoutsViewModel = CustomPresetsViewModel<CustomMetricsStatisticsGridLayoutsViewModel, CustomMetricsStatisticsGridLayoutPreset>.GetDummyInstance();
        
        ImportExportHandler = new ConfigurationExportImportHandler();
        
        // Uses the machine's local zone when ContentViewModel lists it among the configured zones,
        // otherwise UTC. It is assigned before the profile so the EventsViewModel built next gets
        // the chosen zone.
        this.ViewTimeZone = this.ContentViewModel.ConfiguredTimeZones.Contains(TimeZoneInfoSource.LocalTimeZoneInfo)
          ? TimeZoneInfoSource.LocalTimeZoneInfo
          : TimeZoneInfoSource.UtcTimeZoneInfo;
        
        var measurementProfiles = All.MeasurementProfiles.Entities;
        // Selecting the first profile runs OnMeasurementProfileChanged, which loads presets and
        // creates the EventsViewModel. With no profiles the value stays null, the setter returns
        // early and nothing is created.
        this.MeasurementProfile = measurementProfiles.FirstOrDefault();
        // Covers that null-profile case, so an EventsViewModel exists after construction in both
        // cases.
        if (this.EventsViewModel == null)
        {
            this.EventsViewModel = new EventsViewModel(this.MeasurementProfile, this.ViewTimeZone);
        }
        // Saved preferences override the defaults, but each value is applied only when it still
        // resolves, so a deleted profile or an out-of-range zone index keeps the default.
        if (MainViewPreferences.TryLoad(out var preferences))
        {
            if (preferences.MeasurementProfileId is not null)
            {
                // Switching profile here again reloads presets and rebuilds EventsViewModel, but
                // queues no reload because initialization is still flagged.
                var selectedMeasurementProfile = measurementProfiles.FirstOrDefault(x => x.Id==preferences.MeasurementProfileId.Value);
                if (selectedMeasurementProfile != null)
                {
                    this.MeasurementProfile = selectedMeasurementProfile;
                }
            }
            
            // The index must lie inside TimeZoneInfosByIndex, and the entry for an unspecified
            // zone is ignored, so in either case the constructor's earlier choice stands.
            if (preferences.ViewTimeZoneIndex >= 0 && preferences.ViewTimeZoneIndex < TimeZoneInfoSource.TimeZoneInfosByIndex.Length)
            {
                var timeZoneInfo = TimeZoneInfoSource.TimeZoneInfosByIndex[preferences.ViewTimeZoneIndex];
                if (!timeZoneInfo.Equals(TimeZoneInfoSource.UnspecifiedTimeZoneInfo))
                {
                    this.ViewTimeZone = timeZoneInfo;
                }
            }
            
            this.YAxisMaximumValueAutoRange = preferences.YAxisMaximumValueAutoRange;
            this.ShowPerformanceStandardDeviationRangeArea = preferences.ShowPerformanceStandardDeviationRangeArea;
            this.ShowPingStandardDeviationRangeArea = preferences.ShowPingStandardDeviationRangeArea;
            
            this.ContentViewModel.TrendLineStatus.TrendLineType = preferences.TrendLineType;
            this.ContentViewModel.TrendLineStatus.AveragingPeriod = preferences.TrendLineAveragingPeriod;
            this.ContentViewModel.TrendLineStatus.ShowTrendLinesWithoutMetrics = preferences.ShowTrendLinesWithoutMetrics;
            // The stored id is matched against the loaded result value specifications; an id with
            // no match leaves ContentViewModel's selection untouched.
            if (preferences.ResultValueSpecificationIdForAveragesChartData.HasValue)
            {
                var resultValueSpecification = All.ResultValueSpecifications.Entities.FirstOrDefault(x=>x.Id==preferences.ResultValueSpecificationIdForAveragesChartData);
                if (resultValueSpecification is not null)
                {
                    this.ContentViewModel.SelectedResultValueSpecificationForAveragesChartData = resultValueSpecification;
                } 
            }
        }
        
        // From here on, profile and time zone changes queue reloads.
        this.viewModelIsInitializing = false;
    }
    
    /// <summary>
    /// Holds the loaded metrics, events, statistics rows, view zone and currently loaded UTC period
    /// that this class reads to decide what to load.
    /// </summary>
    public ContentViewModel ContentViewModel { get; }
    
    public MeasurementProfile? MeasurementProfile
    {
        get => this.measurementProfile;
        set
        {
            // Compared with object.Equals; reselecting the same profile skips the preset reload
            // and the content clearing.
            if (Equals(this.measurementProfile, value))
            {
                return;
            }
            
            this.measurementProfile = value;
            OnMeasurementProfileChanged();
            OnPropertyChanged();
        }
    }
    
    private ConfigurationExportImportHandler ImportExportHandler { get; }
    
    /// <summary>
    /// Runs on each profile change. It reloads both preset view models for the new profile and
    /// replaces EventsViewModel when that belongs to another profile. It then drops all displayed
    /// content and, outside the constructor, queues a reload of the current period.
    /// </summary>
    private void OnMeasurementProfileChanged()
    {
        LoadCustomMetricsDisplayPresetsViewModel();
        LoadCustomMetricsStatisticsGridLayoutsViewModel();
        
        if (this.EventsViewModel?.MeasurementProfile != this.MeasurementProfile)
        {
            this.EventsViewModel = new EventsViewModel(this.MeasurementProfile, this.ViewTimeZone);
        }
        
        this.ContentViewModel.ClearAll();
        if (!this.viewModelIsInitializing)
        {
            RequestReloadMetrics();
        }
    }
    /// <summary>
    /// Called by the view once attached. It first loads the 25 hours up to the end of the current
    /// hour and only then restores the last active preset of each kind, so restoration runs after
    /// the initial load has finished.
    /// </summary>
    public async Task ViewLoadedAndAttached()
    {
        await SetPeriodOfTime(PeriodOfTimeDefinition.Last25Hours);
        
        ((ICustomPresetsViewModel)this.CustomMetricsDisplayPresetsViewModel).LoadLastActivePreset();
        ((ICustomPresetsViewModel)this.CustomMetricsStatisticsGridLayoutsViewModel).LoadLastActivePreset();
    }
    
    /// <summary>
    /// Built on first read and cached in windowTitle; combines the profile name from
    /// ApplicationPaths with the executing assembly version.
    /// </summary>
    public string WindowTitle
    {
        get
        {
            return this.windowTitle ??= GetWindowTitle();
        }
    }
    private string GetWindowTitle()
    {
        var productVersion = Assembly.GetExecutingAssembly().GetName().Version;
        var profileName = ApplicationPaths.Current.ProfileName;
        return $"priraZo Performance Analytics [{profileName}] v{productVersion}";
    }
    
    public bool YAxisMaximumValueAutoRange
    {
        get => this.yAxisMaximumValueAutoRange;
        set
        {
            if (this.yAxisMaximumValueAutoRange == value)
            {
                return;
            }
            
            this.yAxisMaximumValueAutoRange = value;
            OnPropertyChanged();
        }
    }
    
    public bool ShowPerformanceStandardDeviationRangeArea
    {
        get => this.showPerformanceStandardDeviationRangeArea;
        set
        {
            if (this.showPerformanceStandardDeviationRangeArea == value)
            {
                return;
            }
            
            this.showPerformanceStandardDeviationRangeArea = value;
            OnPropertyChanged();
        }
    }
    
    public bool ShowPingStandardDeviationRangeArea
    {
        get => this.showPingStandardDeviationRangeArea;
        set
        {
            if (this.showPingStandardDeviationRangeArea == value)
            {
                return;
            }
            
            this.showPingStandardDeviationRangeArea = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Stored in ContentViewModel rather than here. Setting it re-raises every property derived
    /// from the zone, since the same UTC timestamps now map to different view times.
    /// </summary>
    public TimeZoneInfo ViewTimeZone
    {
        get => this.ContentViewModel.ViewTimeZone;
        set
        {
            if (Equals(ViewTimeZone, value))
            {
                return;
            }
            
            // Old and new values are both read back through ContentViewModel, so the change
            // handler sees what SetViewTimeZone actually stored.
            var oldViewTimeZone = this.ViewTimeZone;
            this.ContentViewModel.SetViewTimeZone(value);
            OnPropertyChanged(nameof(this.ViewTimeZoneNow));
            OnPropertyChanged(nameof(this.ViewTimeZoneToday));
            OnPropertyChanged(nameof(this.ViewFromTimestamp));
            OnPropertyChanged(nameof(this.ViewToTimestamp));
            
            var newViewTimeZone = this.ViewTimeZone;
            OnViewTimeZoneChanged(oldViewTimeZone, newViewTimeZone);
            
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Queues a reload of the current UTC period shown in the new zone and is skipped during
    /// construction; the arguments are not used.
    /// </summary>
    private void OnViewTimeZoneChanged(object oldValue, object? newValue)
    {
        if (this.viewModelIsInitializing)
        {
            return;
        }
        
        RequestReloadMetrics();
    }
    
    /// <summary>
    /// Current wall-clock time in the view zone, returned with unspecified kind so it can be fed
    /// back into the View timestamps and ConvertTimeToUtc.
    /// </summary>
    public DateTime ViewTimeZoneNow => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, this.ViewTimeZone).ToUnspecifiedDateTimeKind();
    
    /// <summary>
    /// Midnight of today in the view zone; the base for the day, week, month and year periods.
    /// </summary>
    public DateTime ViewTimeZoneToday => this.ViewTimeZoneNow.Date;
    
    /// <summary>
    /// View-zone projection of UtcFromTimestamp. Written values must be of unspecified kind or
    /// match the zone, and must exist in it, otherwise TimeZoneInfo.ConvertTimeToUtc throws
    /// ArgumentException.
    /// </summary>
    public DateTime ViewFromTimestamp
    {
        get => TimeZoneInfo.ConvertTimeFromUtc(this.UtcFromTimestamp, this.ViewTimeZone).ToUnspecifiedDateTimeKind();
        set
        {
            var oldValue = this.ViewFromTimestamp;
            
            if (Equals(this.ViewFromTimestamp, value))
            {
                return;
            }
            
            // Moving the start moves the end by the same amount and keeps the span. For example,
            // 08:00 to 10:00 with a new start of 09:00 gives a duration of +1 h and an end of
            // 11:00.
            var duration = value - oldValue;
            
            this.UtcFromTimestamp = TimeZoneInfo.ConvertTimeToUtc(value, this.ViewTimeZone);
            // A shifted end beyond the DateTime range throws. The exception is swallowed, so the
            // end stays where it was while the start still moves.
            try
            {
                this.UtcToTimestamp = this.UtcToTimestamp.Add(duration);
            }
            catch (Exception) { }
            
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Sets only the end; unlike the start setter, it shifts nothing else.
    /// </summary>
    public DateTime ViewToTimestamp
    {
        get => TimeZoneInfo.ConvertTimeFromUtc(this.UtcToTimestamp, this.ViewTimeZone).ToUnspecifiedDateTimeKind();
        set
        {
            if (Equals(this.ViewToTimestamp, value))
            {
                return;
            }
            
            this.UtcToTimestamp = TimeZoneInfo.ConvertTimeToUtc(value, this.ViewTimeZone);
            
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Raw UTC start of the displayed period. The getter re-checks the kind, so a non-UTC value
    /// surfaces as an exception on read.
    /// </summary>
    public DateTime UtcFromTimestamp
    {
        get
        {
            ValidateDateTimeKindUtc(this.utcFromTimestamp);
            return this.utcFromTimestamp;
        }
        set
        {
            if (Equals(this.utcFromTimestamp, value))
            {
                return;
            }
            // Rejects non-UTC values with InvalidOperationException before storing.
            ValidateDateTimeKindUtc(value);
            
            this.utcFromTimestamp = value;
            // Also notifies the view-zone projection, since that is derived from this value.
            OnPropertyChanged(nameof(this.ViewFromTimestamp));
            OnPropertyChanged();
        }
    }
    
    public DateTime UtcToTimestamp
    {
        get
        {
            ValidateDateTimeKindUtc(this.utcToTimestamp);
            return this.utcToTimestamp;
        }
        set
        {
            if (Equals(this.utcToTimestamp, value))
            {
                return;
            }
            ValidateDateTimeKindUtc(value);
            
            this.utcToTimestamp = value;
            OnPropertyChanged(nameof(this.ViewToTimestamp));
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// CallerMemberName fills in the calling property's name, for example UtcToTimestamp, for the
    /// message.
    /// </summary>
    private void ValidateDateTimeKindUtc(DateTime value, [CallerMemberName] string? propertyName = null)
    {
        if (value.Kind == DateTimeKind.Utc)
        {
            return;
        }
        
        throw new InvalidOperationException($"{propertyName} property of {nameof(MainViewModel)} only accepts DateTime values of kind UTC, but new value is of kind {value.Kind}.");
    }
    
    /// <summary>
    /// Created on first use; the view binds it with a PeriodOfTimeDefinition parameter.
    /// </summary>
    public ICatelCommand SetPeriodOfTimeCommand
    {
        get
        {
            return this.setPeriodOfTimeCommand ??= new TaskCommand<PeriodOfTimeDefinition>(SetPeriodOfTime);
        }
    }
    /// <summary>
    /// Computes a new view-zone period from the chosen definition, loads it, then updates the
    /// displayed timestamps. Hour-based choices run from a base hour back to 59 minutes past that
    /// hour. Day-based choices run from midnight N days back to the end of today.
    /// </summary>
    public async Task SetPeriodOfTime(PeriodOfTimeDefinition periodOfTimeDefinition)
    {
        var viewTimeZoneNow = this.ViewTimeZoneNow;
        // Strips the minutes but keeps seconds and fractions. At 14:37:23 this gives 14:00:23, so
        // Last4Hours becomes 10:00:23 to 14:59:23.
        var viewTimeZoneLastFullHour = viewTimeZoneNow.AddMinutes(-viewTimeZoneNow.Minute);
        var viewTimeZoneToday = this.ViewTimeZoneToday;
        var from = this.ViewFromTimestamp;
        var to = this.ViewToTimestamp;
        
        // Back and Forward entries widen the current period on one side only. Yesterday, Today and
        // the Last/This week, month and year entries are anchored on today; for example, LastMonth
        // on 15 March runs from 1 February to the end of the day before 1 March.
        var (newFrom, newTo) = periodOfTimeDefinition switch
        {
            PeriodOfTimeDefinition.Current => (from, to),
            PeriodOfTimeDefinition.FromAllAvailableData => await GetViewFromToDateTimeOfAllAvailableData(),
            
            PeriodOfTimeDefinition.Last4Hours => (viewTimeZoneLastFullHour.AddHours(-4), viewTimeZoneLastFullHour.AddMinutes(59)),
            PeriodOfTimeDefinition.Last8Hours => (viewTimeZoneLastFullHour.AddHours(-8), viewTimeZoneLastFullHour.AddMinutes(59)),
            PeriodOfTimeDefinition.Last25Hours => (viewTimeZoneLastFullHour.AddHours(-25), viewTimeZoneLastFullHour.AddMinutes(59)),

            PeriodOfTimeDefinition.Last2Days => (viewTimeZoneToday.AddDays(-2), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last3Days => (viewTimeZoneToday.AddDays(-3), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last4Days => (viewTimeZoneToday.AddDays(-4), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last8Days => (viewTimeZoneToday.AddDays(-8), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last35Days => (viewTimeZoneToday.AddDays(-35), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last100Days => (viewTimeZoneToday.AddDays(-100), viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Last400Days => (viewTimeZoneToday.AddDays(-400), viewTimeZoneToday.AsEndOfDayDateTime()),
            
            PeriodOfTimeDefinition.OneHourBack => (from.AddHours(-1), to),
            PeriodOfTimeDefinition.OneHourForward => (from, to.AddHours(1)),
            PeriodOfTimeDefinition.OneDayBack => (from.AddDays(-1), to),
            PeriodOfTimeDefinition.Yesterday => (viewTimeZoneToday.AddDays(-1), viewTimeZoneToday.AddDays(-1).AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.Today => (viewTimeZoneToday, viewTimeZoneToday.AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.OneDayForward => (from, to.AddDays(1)),
            PeriodOfTimeDefinition.OneWeekBack => (from.AddWeeks(-1), to),
            
            PeriodOfTimeDefinition.LastWeek => (viewTimeZoneToday.FirstDayOfWeek().AddWeeks(-1), viewTimeZoneToday.LastDayOfWeek().AddWeeks(-1).AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.ThisWeek => (viewTimeZoneToday.FirstDayOfWeek(), viewTimeZoneToday.LastDayOfWeek().AsEndOfDayDateTime()),
            
            PeriodOfTimeDefinition.OneWeekForward => (from, to.AddWeeks(1)),
            PeriodOfTimeDefinition.OneMonthBack => (from.AddMonths(-1), to),
            
            PeriodOfTimeDefinition.LastMonth => (viewTimeZoneToday.FirstDayOfMonth().AddMonths(-1), viewTimeZoneToday.FirstDayOfMonth().AddDays(-1).AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.ThisMonth => (viewTimeZoneToday.FirstDayOfMonth(), viewTimeZoneToday.LastDayOfMonth().AsEndOfDayDateTime()),
            
            PeriodOfTimeDefinition.OneMonthForward => (from, to.AddMonths(1)),
            
            PeriodOfTimeDefinition.OneYearBack => (from.AddYears(-1), to),
            PeriodOfTimeDefinition.LastYear => (viewTimeZoneToday.FirstDayOfYear().AddYears(-1), viewTimeZoneToday.LastDayOfYear().AddYears(-1).AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.ThisYear => (viewTimeZoneToday.FirstDayOfYear(), viewTimeZoneToday.LastDayOfYear().AsEndOfDayDateTime()),
            PeriodOfTimeDefinition.OneYearForward => (from, to.AddYears(1)),
            
            _ => throw new ArgumentOutOfRangeException(nameof(periodOfTimeDefinition), periodOfTimeDefinition, null)
        };
        
        // Converts the view-zone pair to UTC for Load.
        var utcPeriodOfTime = new PeriodOfTime(newFrom, newTo, this.ViewTimeZone).ToUtcPeriodOfTime();
        
        // Narrowing on either side marks the period for replacement; Load repeats this check
        // against what is actually loaded.
        var replaceExistingMetrics = newFrom > from || newTo < to;
        // Loads before the timestamps change, so the timestamps show the new period only once its
        // metrics are in.
        await Load(utcPeriodOfTime, replaceExistingMetrics: replaceExistingMetrics);
        
        // The start is set before the end. Assigning the start shifts the end by the same amount,
        // and the following end assignment then overrides that shift with the exact value.
        this.ViewFromTimestamp = newFrom;
        this.ViewToTimestamp = newTo;
        // Only the all-data choice refits the chart's scale and zoom to the new span.
        if (periodOfTimeDefinition==PeriodOfTimeDefinition.FromAllAvailableData)
        {
            FitChartScaleAndZoom();
        }
    }
    /// <summary>
    /// Covers the min and max timestamps of the series selected as active. The returned values are
    /// in the view time zone with unspecified kind, which is what SetPeriodOfTime expects.
    /// </summary>
    private async Task<(DateTime, DateTime)> GetViewFromToDateTimeOfAllAvailableData()
    {
        // Limits the range to series whose rows are active in the statistics grid; with none
        // active, the repository receives an empty list.
        var loadedMetricSeries = this.ContentViewModel.MetricStatisticsRows.Where(x=>x.VisualState.IsSelectedAsActive).Select(x=>x.MetricSerie).ToList();
        
        using var context = Session.GetContext();
        // The second element of the returned tuple is not needed here.
        var (combinedUtcMetricsPeriodOfTime, _) = await context.Metrics.GetMinMaxMetricTimestamps(loadedMetricSeries);
        var viewPeriodOfTime = combinedUtcMetricsPeriodOfTime.ToTimeZonePeriodOfTime(this.ViewTimeZone);
        var viewFromDateTime = viewPeriodOfTime.Begin.ToUnspecifiedDateTimeKind();
        var viewToDateTime = viewPeriodOfTime.End.ToUnspecifiedDateTimeKind();
        return (viewFromDateTime, viewToDateTime);
    }
    
    /// <summary>
    /// Core loader. It finds the UTC ranges missing from ContentViewModel, chooses raw or
    /// day-aggregated metrics, clears or extends the content, loads every matching series per
    /// missing range, then arms or drops the auto-load timer. addMetrics keeps existing metrics
    /// even for a narrower request. requeryRequestedPeriodOfTime queries the requested range again
    /// even when it is already covered.
    /// </summary>
    private async Task Load(PeriodOfTime utcPeriodOfTime,
                            bool replaceExistingMetrics = false,
                            ChartViewMetricsAggregationMode aggregationMode = ChartViewMetricsAggregationMode.Automatic,
                            bool addMetrics = false,
                            bool requeryRequestedPeriodOfTime = false)
    {
        // Stopped up front so a pending tick cannot start a second load while this one runs.
        this.autoLoadTimer?.Stop();
        
        using var context = Session.GetContext();
        
        // Only series enabled for viewing that belong to the selected profile or to no profile,
        // ordered by PrimarySortOrder.
        var metricSeries = (await context.MetricSeries.GetAll()).Where(x => x.MetricIsEnabledToView && (x.MeasurementProfile is null || x.MeasurementProfile == this.MeasurementProfile))
                                                                                 .OrderBy(x => x.PrimarySortOrder).ToList();
        
        var currentUtcPeriodOfTime = this.ContentViewModel.CurrentUtcPeriodOfTime;
        
        var requestedUtcPeriodOfTime = utcPeriodOfTime;
        
        var missingUtcPeriodOfTimes = new List<PeriodOfTime>();
        
        // Nothing is loaded yet, so there is nothing to extend.
        if (currentUtcPeriodOfTime.IsZero)
        {
            replaceExistingMetrics = true;
        }
        // A request narrower than the loaded period on either side replaces everything unless
        // addMetrics is set. This assignment overrides the earlier value either way.
        if (requestedUtcPeriodOfTime.BeginUtc > currentUtcPeriodOfTime.BeginUtc || requestedUtcPeriodOfTime.EndUtc < currentUtcPeriodOfTime.EndUtc)
        {
            replaceExistingMetrics = !addMetrics;
        }
        // Replace path: the whole request, clamped into the valid bounds, becomes the only missing
        // range.
        if (replaceExistingMetrics)
        {
            if (requestedUtcPeriodOfTime.BeginUtc< this.validMinUtcDateTime || requestedUtcPeriodOfTime.EndUtc>this.validMaxUtcDateTime)
            {
                requestedUtcPeriodOfTime = new PeriodOfTime(requestedUtcPeriodOfTime.BeginUtc.LimitedTo(this.validMinUtcDateTime, this.validMaxUtcDateTime), requestedUtcPeriodOfTime.EndUtc.LimitedTo(this.validMinUtcDateTime, this.validMaxUtcDateTime), TimeZoneInfoSource.UtcTimeZoneInfo);
            }
            missingUtcPeriodOfTimes.Add(requestedUtcPeriodOfTime);
        }
        else if (requeryRequestedPeriodOfTime)
        {
            // The auto-load timer's follow-up loads normally take this path: the request overlaps
            // what is loaded but is queried again to pick up new metrics.
            missingUtcPeriodOfTimes.Add(requestedUtcPeriodOfTime);
        }
        else
        {
            // Extend path: only the uncovered edges are loaded. With 1 to 3 May loaded and 30
            // April to 3 May requested, only 30 April to 1 May is missing; a request wider on both
            // sides yields two ranges.
            if (requestedUtcPeriodOfTime.BeginUtc < currentUtcPeriodOfTime.BeginUtc)
            {
                var beginUtcInParsableDateTimeRange = requestedUtcPeriodOfTime.BeginUtc.LimitedTo(this.validMinUtcDateTime, this.validMaxUtcDateTime);
                var missingUtcPeriodOfTimeBefore = new PeriodOfTime(beginUtcInParsableDateTimeRange, currentUtcPeriodOfTime.BeginUtc, TimeZoneInfoSource.UtcTimeZoneInfo);
                missingUtcPeriodOfTimes.Add(missingUtcPeriodOfTimeBefore);
            }
            
            if (requestedUtcPeriodOfTime.EndUtc > currentUtcPeriodOfTime.EndUtc)
            {
                var endUtcInParsableDateTimeRange = requestedUtcPeriodOfTime.EndUtc.LimitedTo(this.validMinUtcDateTime, this.validMaxUtcDateTime);
                var missingUtcPeriodOfTimeAfter = new PeriodOfTime(currentUtcPeriodOfTime.EndUtc, endUtcInParsableDateTimeRange, TimeZoneInfoSource.UtcTimeZoneInfo);
                missingUtcPeriodOfTimes.Add(missingUtcPeriodOfTimeAfter);
            }
        }
        
        // Overall span of all missing ranges, used for the events query. With no missing range
        // both ends fall back to the sentinel, and the span becomes PeriodOfTime.Zero.
        var loadUtcFromDateTime = missingUtcPeriodOfTimes.Any() ? missingUtcPeriodOfTimes.Min(x => x.BeginUtc) : this.utcMinDateTime;
        var loadUtcToDateTime = missingUtcPeriodOfTimes.Any() ? missingUtcPeriodOfTimes.Max(x => x.EndUtc) : this.utcMinDateTime;
        var loadUtcPeriodOfTimeMetrics = loadUtcFromDateTime == utcMinDateTime && loadUtcToDateTime == utcMinDateTime
                                           ? PeriodOfTime.Zero
                                           : new PeriodOfTime(loadUtcFromDateTime, loadUtcToDateTime, TimeZoneInfoSource.UtcTimeZoneInfo);
        
        // When extending, the already loaded period joins the missing ranges, so the aggregation
        // decision below looks at the total span that will be shown.
        var combinedMissingUtcPeriodOfTimes = missingUtcPeriodOfTimes.ToList();
        if (!replaceExistingMetrics)
        {
            var currentPeriodUtcOfTime = this.ContentViewModel.CurrentUtcPeriodOfTime;
            if (!currentPeriodUtcOfTime.IsZero)
            {
                combinedMissingUtcPeriodOfTimes.Add(this.ContentViewModel.CurrentUtcPeriodOfTime);
            }
        }
        var combinedUtcFromDateTime = combinedMissingUtcPeriodOfTimes.Any()
                                        ? combinedMissingUtcPeriodOfTimes.Min(x => x.BeginUtc)
                                        : this.utcMinDateTime;
        var combinedUtcToDateTime = combinedMissingUtcPeriodOfTimes.Any()
                                      ? combinedMissingUtcPeriodOfTimes.Max(x => x.EndUtc)
                                      : this.utcMinDateTime;
        // With no ranges at all, both ends are the sentinel and the duration is zero.
        var combinedDuration = combinedUtcToDateTime.Subtract(combinedUtcFromDateTime);
        
        // Automatic switches to day aggregates above seven days of combined span. KeepAsCurrent
        // keeps whatever kind is loaded and falls back to the same rule when nothing is; for
        // example, 3 loaded days extended by 5 earlier days gives 8 days, so Automatic picks
        // aggregates.
        bool loadAggregatedMetrics = aggregationMode switch
        {
            ChartViewMetricsAggregationMode.Automatic => combinedDuration.TotalDays>7,
            ChartViewMetricsAggregationMode.KeepAsCurrent => this.ContentViewModel.IsAggregatedMetrics ?? combinedDuration.TotalDays>7,
            ChartViewMetricsAggregationMode.NotAggregated => false,
            ChartViewMetricsAggregationMode.AggregatedByDays => true,
            _ => throw new ArgumentOutOfRangeException(nameof(aggregationMode), aggregationMode, null)
        };
        // KeepAsCurrent is not a user selection, so the mode shown as selected stays as it was.
        if (aggregationMode != ChartViewMetricsAggregationMode.KeepAsCurrent)
        {
            this.SelectedAggregationMode = aggregationMode;
        }
        
        var currentIsAggregatedMetrics = this.ContentViewModel.IsAggregatedMetrics;
        // Loaded data of the other kind cannot be merged, so everything is replaced and the whole
        // request becomes the single missing range. Continuing the example, the 3 raw days are
        // dropped and all 8 days reload as aggregates.
        if (currentIsAggregatedMetrics.HasValue && !Equals(currentIsAggregatedMetrics, loadAggregatedMetrics))
        {
            replaceExistingMetrics = true;
            missingUtcPeriodOfTimes.Clear();
            missingUtcPeriodOfTimes.Add(requestedUtcPeriodOfTime);
        }
        
        if (replaceExistingMetrics)
        {
            this.ContentViewModel.ClearMetrics();
        }
        
        // Events are fetched once for the overall missing span and split per range below.
        var events = await context.Events.GetBy(new EventsRepository.GetByConditions(null, this.MeasurementProfile, true, loadUtcPeriodOfTimeMetrics));
        
        var anyAggregatedMetrics = false;
        // Ranges are processed one after another; within a range, all series load concurrently.
        foreach (var missingUtcPeriodOfTime in missingUtcPeriodOfTimes)
        {
            var tasks = metricSeries.Select(x => MetricsSource.LoadMetrics(x, this.ViewTimeZone, missingUtcPeriodOfTime, loadAggregatedMetrics: loadAggregatedMetrics)).ToList();
            
            while (tasks.Any())
            {
                // Results are handled in completion order, so fast series appear first. Result
                // does not block on a finished task but rethrows a fault as AggregateException.
                var task = await Task.WhenAny(tasks);
                tasks.Remove(task);
                
                var result = task.Result;
                var isAggregatedMetrics = result.IsAggregatedMetrics;
                // Records whether any series actually came back aggregated; this decides about the
                // auto-load timer at the end.
                anyAggregatedMetrics |= isAggregatedMetrics;

                var list = result.Metrics.AsCollection();
                // When extending, a series with no new metrics is skipped; when replacing, even
                // empty results are passed on.
                if (replaceExistingMetrics || list.Count > 0)
                {
                    this.ContentViewModel.Add(result.MetricSerie, list, isAggregatedMetrics, this.ViewTimeZone, missingUtcPeriodOfTime, replaceExistingMetrics: replaceExistingMetrics);
                }

                // A brief await between series, handing control back to the caller's context
                // before the next result is handled.
                await Task.Delay(1);
            }

            // An event belongs to the range when it begins or ends inside it; events marked
            // invisible are left out.
            var eventsInPeriodOfTime = events.Where(x => x.IsVisible)
                                             .Where(x => missingUtcPeriodOfTime.Includes(x.BeginTimestampUtc) || missingUtcPeriodOfTime.Includes(x.EndTimestampUtc))
                                             .ToList();
            this.ContentViewModel.AddEventsIfMissing(eventsInPeriodOfTime);
        }

        // Re-raises the notification for YAxisMaximumValueAutoRange without changing its value, so
        // bindings re-read it against the new data.
        this.OnPropertyChanged(nameof(this.YAxisMaximumValueAutoRange));

        // Tells ContentViewModel that this load's additions are complete.
        this.ContentViewModel.LoadCompleted();

        var newCurrentPot = this.ContentViewModel.CurrentUtcPeriodOfTime;
        // Auto-loading is armed only when the loaded period ends today in UTC, its end hour is not
        // after the current UTC hour, and no series came back aggregated. For example, an end of
        // 14:59 UTC today at 14:20 UTC gives 14 <= 14, so the timer starts.
        var endDateIsToday = newCurrentPot.EndUtc.Date == DateTime.UtcNow.Date;
        var hourIsPast = newCurrentPot.EndUtc.Hour <= DateTime.UtcNow.Hour;

        if (!anyAggregatedMetrics && endDateIsToday && hourIsPast)
        {
            this.autoLoadTimer?.Stop();
            // A fresh timer replaces any earlier one; each tick fires at most one load because the
            // handler stops the timer first.
            this.autoLoadTimer = new DispatcherTimer
                                 {
                                     Interval = TimeSpan.FromSeconds(30),
                                 };

            this.autoLoadTimer.Tick += async (s, e) =>
                                       {
                                           this.autoLoadTimer?.Stop();
                                           // Reloads raw metrics from the start of the loaded end
                                           // hour up to now, with addMetrics and requery set so
                                           // existing metrics stay. That load ends in this same
                                           // check, so polling repeats every 30 seconds while the
                                           // condition holds.
                                           var utcDate = newCurrentPot.EndUtc.Date;
                                           var newPeriod = PeriodOfTime.From(utcDate.AddHours(newCurrentPot.EndUtc.Hour), DateTime.UtcNow);
                                           await Load(newPeriod, replaceExistingMetrics: false, ChartViewMetricsAggregationMode.NotAggregated, true, true);
                                       };

            this.autoLoadTimer.Start();
        }
        else
        {
            // Aggregated data, or a period not reaching the current hour, ends polling.
            this.autoLoadTimer?.Stop();
            this.autoLoadTimer = null;
        }
    }
    
    public AsyncCommand<ChartViewMetricsAggregationMode> ReloadMetricsCommand
    {
        get
        {
            return this.reloadMetricsCommand ??= new AsyncCommand<ChartViewMetricsAggregationMode>(ReloadMetrics);
        }
    }
    /// <summary>
    /// Reloads with the aggregation kind kept as currently loaded; used for profile and zone
    /// changes.
    /// </summary>
    private void RequestReloadMetrics()
    {
        RequestReloadMetrics(ChartViewMetricsAggregationMode.KeepAsCurrent);
    }
    private void RequestReloadMetrics(ChartViewMetricsAggregationMode aggregationMode)
    {
        if (this.viewModelIsInitializing)
        {
            return;
        }
        
        // Queued on the calling thread's dispatcher rather than awaited, so the reload starts
        // after the current property change has finished.
        Dispatcher.CurrentDispatcher.BeginInvoke(async () =>
                                                 {
                                                     await ReloadMetrics(aggregationMode);
                                                 });
    }
    /// <summary>
    /// Reloads the current UTC period completely in the given mode; while a reload is running,
    /// further calls return at once without effect.
    /// </summary>
    public async Task ReloadMetrics(ChartViewMetricsAggregationMode aggregationMode)
    {
        if (this.isReloading)
        {
            return;
        }
        
        try
        {
            this.isReloading = true;
            // Built from the raw UTC timestamps, so it follows whatever the View setters last
            // stored.
            var utcPeriodOfTime = new PeriodOfTime(this.UtcFromTimestamp, this.UtcToTimestamp, TimeZoneInfoSource.UtcTimeZoneInfo);
            await Load(utcPeriodOfTime, replaceExistingMetrics: true, aggregationMode);
        }
        finally
        {
            this.isReloading = false;
        }
    }
    
    /// <summary>
    /// Mirrors the mode of the last load that was not KeepAsCurrent; each change re-raises the
    /// three boolean helpers the view binds to.
    /// </summary>
    public ChartViewMetricsAggregationMode SelectedAggregationMode
    {
        get => this.selectedAggregationMode;
        set
        {
            if (this.selectedAggregationMode == value)
            {
                return;
            }
            
            this.selectedAggregationMode = value;
            
            OnPropertyChanged(nameof(this.IsAggregationModeNotAggregatedSelected));
            OnPropertyChanged(nameof(this.IsAggregationModeAggregatedByDaysSelected));
            OnPropertyChanged(nameof(this.IsAggregationModeAutomaticDaysSelected));
            OnPropertyChanged();
        }
    }
    public bool IsAggregationModeNotAggregatedSelected => this.SelectedAggregationMode == ChartViewMetricsAggregationMode.NotAggregated;
    public bool IsAggregationModeAggregatedByDaysSelected => this.SelectedAggregationMode == ChartViewMetricsAggregationMode.AggregatedByDays;
    public bool IsAggregationModeAutomaticDaysSelected => this.SelectedAggregationMode == ChartViewMetricsAggregationMode.Automatic;
    
    public AsyncCommand ExportConfigToFileCommand
    {
        get
        {
            return this.exportConfigToFileCommand ??= new AsyncCommand(ExportConfigToFile);
        }
    }
    private async Task ExportConfigToFile()
    {
        await this.ImportExportHandler.ExportAllToFile();
    }
    
    public AsyncCommand<object?> ImportConfigFromFileCommand
    {
        get
        {
            return this.importConfigFromFileCommand ??= new AsyncCommand<object?>(ImportConfigFromFile);
        }
    }
    /// <summary>
    /// With a ConfigurationGridView as parameter, the import also updates that grid through its
    /// view model, and nothing is imported if its DataContext is not a ConfigurationGridViewModel.
    /// Any other parameter, null included, runs the plain import.
    /// </summary>
    private async Task ImportConfigFromFile(object? parameter)
    {
        if (parameter is ConfigurationGridView configurationGridView)
        {
            var configurationGridViewModel = configurationGridView.DataContext as ConfigurationGridViewModel;
            if (configurationGridViewModel is null)
            {
                return;
            }
        
            await this.ImportExportHandler.ImportConfigFromFileAndUpdateGrid( configurationGridViewModel);
            return;
        }
        
        await this.ImportExportHandler.ImportConfigFromFile();
    }
    
    public bool IsEventsViewVisible
    {
        get => this.isEventsViewVisible;
        set
        {
            if (this.isEventsViewVisible == value)
            {
                return;
            }
            
            this.isEventsViewVisible = value;
            OnPropertyChanged();
        }
    }
    
    public EventsViewModel? EventsViewModel
    {
        get => this.eventsViewModel;
        set
        {
            if (Equals(this.eventsViewModel, value))
            {
                return;
            }
            
            // Reassigning hands the load callback from the old instance to the new one.
            var oldValue = this.EventsViewModel;
            this.eventsViewModel = value;
            OnEventsViewModelChanged(oldValue, this.EventsViewModel);
            
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// The detached view model gets Task.FromResult, a callback that completes at once without
    /// loading, so it can no longer change the period; only the attached one reaches the handler
    /// below.
    /// </summary>
    private void OnEventsViewModelChanged(object? oldValue, object? newValue)
    {
        if (oldValue is EventsViewModel oldEventsViewModel)
        {
            oldEventsViewModel.LoadPeriodOfTimeRequestCallback = Task.FromResult;
        }
        
        if (newValue is EventsViewModel newEventsViewModel)
        {
            newEventsViewModel.LoadPeriodOfTimeRequestCallback = EventsViewModelLoadPeriodOfTimeRequestHandler;
        }
    }
    /// <summary>
    /// Called when the events view asks for a period. It stores the period as the displayed UTC
    /// range, hides the events view and reloads completely while the wait cursor is shown.
    /// </summary>
    private async Task EventsViewModelLoadPeriodOfTimeRequestHandler(PeriodOfTime utcPeriodOfTime)
    {
        Mouse.OverrideCursor = Cursors.Wait;
        
        // Set directly on the UTC properties, so the start setter does not shift the end.
        this.UtcFromTimestamp = utcPeriodOfTime.BeginUtc;
        this.UtcToTimestamp = utcPeriodOfTime.EndUtc;
        this.IsEventsViewVisible = false;
        
        await Load(utcPeriodOfTime, replaceExistingMetrics: true);
        
        Mouse.OverrideCursor = null;
    }
    
    /// <summary>
    /// Filled in by the view that handles the request, with the statistics grid it owns.
    /// </summary>
    public class RequestingXamDataGridEventArgs : EventArgs
    {
        public XamDataGrid? XamDataGrid { get; set; }
    }
    public event EventHandler<RequestingXamDataGridEventArgs>? RequestingStatisticsXamDataGrid;
    /// <summary>
    /// Asks the view for the statistics grid through RequestingStatisticsXamDataGrid. Returns false
    /// when nobody subscribes or no handler supplies a grid, and callers then skip all grid
    /// customization work.
    /// </summary>
    private bool TryRequestStatisticsXamDataGrid([MaybeNullWhen(false)] out XamDataGrid statisticsXamDataGrid)
    {
        var e = new RequestingXamDataGridEventArgs();
        RequestingStatisticsXamDataGrid?.Invoke(this, e);
        statisticsXamDataGrid = e.XamDataGrid;
        return statisticsXamDataGrid is not null;
    }
    
    /// <summary>
    /// Replaces the display preset view model for the selected profile. The old instance is
    /// disposed first, and without a profile a placeholder is used.
    /// </summary>
    private void LoadCustomMetricsDisplayPresetsViewModel()
    {
        this.CustomMetricsDisplayPresetsViewModel.Dispose();
        
        if (this.MeasurementProfile is null)
        {
            this.CustomMetricsDisplayPresetsViewModel = CustomPresetsViewModel<CustomMetricsDisplayPresetsViewModel, CustomMetricsDisplayPreset>.GetDummyInstance();
            return;
        }
        
        // AsyncContext.Run blocks until LoadFor completes, so the profile setter returns with
        // presets already loaded. The two callbacks let the preset view model capture and restore
        // this view model's state.
        this.CustomMetricsDisplayPresetsViewModel = AsyncContext.Run(() => CustomPresetsViewModel<CustomMetricsDisplayPresetsViewModel, CustomMetricsDisplayPreset>.LoadFor(this.MeasurementProfile,
                                                                                                                                                                          CustomMetricsDisplaySetCurrentStateToPreset,
                                                                                                                                                                          CustomMetricsDisplayRestoreCurrentStateFromPreset));
    }
    public CustomMetricsDisplayPresetsViewModel CustomMetricsDisplayPresetsViewModel
    {
        get => this.customMetricsDisplayPresetsViewModel;
        private set
        {
            if (Equals(this.customMetricsDisplayPresetsViewModel, value))
            {
                return;
            }
            
            this.customMetricsDisplayPresetsViewModel = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Captures the current state into a display preset: the state of each statistics row plus only
    /// the sorting and filter parts of the grid customizations.
    /// </summary>
    private void CustomMetricsDisplaySetCurrentStateToPreset(CustomPresetState customPresetState, CustomMetricsDisplayPreset preset)
    {
        preset.StatisticRowStates = this.ContentViewModel.MetricStatisticsRows.Select(CustomMetricsDisplayPreset.StatisticRowState.FromMetricStatisticsRowViewModel).ToList();
        
        if (TryRequestStatisticsXamDataGrid(out var xamDataGrid))
        {
            var xamDataGridCustomizationXml = xamDataGrid.SaveCustomizations(false);
            var maskedXamDataGridCustomizationXml = PrepareXamDataGridCustomizationXml(xamDataGridCustomizationXml, XamDataGridCustomizationSet.DisplayPresets);
            preset.StatisticsGridConfigurationXml = maskedXamDataGridCustomizationXml;
        }
    }
    /// <summary>
    /// Applies a display preset. Rows present in the preset take its active flag and sort order.
    /// Rows missing from it are deactivated and moved back by adding the row count; for example,
    /// with 10 rows a missing row at order 3 gets 13.
    /// </summary>
    private void CustomMetricsDisplayRestoreCurrentStateFromPreset(CustomMetricsDisplayPreset preset)
    {
        foreach (var metricStatisticsRowViewModel in this.ContentViewModel.MetricStatisticsRows)
        {
            var visualState = metricStatisticsRowViewModel.VisualState;
            
            var rowState = preset.StatisticRowStates.FirstOrDefault(x => x.MetricSeriesId == metricStatisticsRowViewModel.MetricSerie.Id);
            if (rowState is null)
            {
                visualState.IsSelectedAsActive = false;
                visualState.RuntimeSortOrder = this.ContentViewModel.MetricStatisticsRows.Count + visualState.RuntimeSortOrder;
            }
            else
            {
                visualState.IsSelectedAsActive = rowState.IsSelectedAsActive;
                visualState.RuntimeSortOrder = rowState.RuntimeSortOrder;
            }
        }
        
        if (TryRequestStatisticsXamDataGrid(out var xamDataGrid))
        {
            // The grid's current customizations serve twice: as the source of the parts this
            // preset does not own, and as the fallback when loading the prepared XML throws.
            var xamDataGridCurrentCustomizationXml = xamDataGrid.SaveCustomizations(true);
            
            try
            {
                var maskedXamDataGridCustomizationXml = PrepareXamDataGridCustomizationXml(preset.StatisticsGridConfigurationXml, XamDataGridCustomizationSet.DisplayPresets, xamDataGridCurrentCustomizationXml);
                xamDataGrid.LoadCustomizations(maskedXamDataGridCustomizationXml);
            }
            catch (Exception)
            {
                xamDataGrid.LoadCustomizations(xamDataGridCurrentCustomizationXml);
            }
        }
    }
    
    
    /// <summary>
    /// Text given to grid-layout presets saved in the default state; compared ordinally, so only an
    /// exact change notifies.
    /// </summary>
    public string DefaultMetricsStatisticsGridLayoutXml
    {
        get => this.defaultMetricsStatisticsGridLayoutXml;
        set
        {
            if (string.Equals(this.defaultMetricsStatisticsGridLayoutXml, value, StringComparison.Ordinal))
            {
                return;
            }
            
            this.defaultMetricsStatisticsGridLayoutXml = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Same pattern as the display presets: dispose, use a placeholder without a profile, otherwise
    /// load synchronously with the two grid-layout callbacks.
    /// </summary>
    private void LoadCustomMetricsStatisticsGridLayoutsViewModel()
    {
        this.CustomMetricsStatisticsGridLayoutsViewModel.Dispose();
        
        if (this.MeasurementProfile is null)
        {
            this.CustomMetricsStatisticsGridLayoutsViewModel = CustomPresetsViewModel<CustomMetricsStatisticsGridLayoutsViewModel, CustomMetricsStatisticsGridLayoutPreset>.GetDummyInstance();
            return;
        }
        
        this.CustomMetricsStatisticsGridLayoutsViewModel = AsyncContext.Run(() => CustomPresetsViewModel<CustomMetricsStatisticsGridLayoutsViewModel, CustomMetricsStatisticsGridLayoutPreset>.LoadFor(this.MeasurementProfile,
                                                                                                                                                                                                          CustomMetricsStatisticsGridLayoutSetCurrentStateToPreset,
                                                                                                                                                                                                          CustomMetricsStatisticsGridLayoutRestoreCurrentStateFromPreset));
    }
    public CustomMetricsStatisticsGridLayoutsViewModel CustomMetricsStatisticsGridLayoutsViewModel
    {
        get => this.customMetricsStatisticsGridLayoutsViewModel;
        private set
        {
            if (Equals(this.customMetricsStatisticsGridLayoutsViewModel, value))
            {
                return;
            }
            
            this.customMetricsStatisticsGridLayoutsViewModel = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// A preset in the default state gets DefaultMetricsStatisticsGridLayoutXml; any other state
    /// captures the grid's current customizations without the sorting and filter parts.
    /// </summary>
    private void CustomMetricsStatisticsGridLayoutSetCurrentStateToPreset(CustomPresetState customPresetState, CustomMetricsStatisticsGridLayoutPreset preset)
    {
        if (customPresetState == CustomPresetState.Default)
        {
            preset.StatisticsGridConfigurationXml = this.DefaultMetricsStatisticsGridLayoutXml;
            return;
        }
        
        if (TryRequestStatisticsXamDataGrid(out var xamDataGrid))
        {
            var xamDataGridCustomizationXml = xamDataGrid.SaveCustomizations(false);
            var maskedXamDataGridCustomizationXml = PrepareXamDataGridCustomizationXml(xamDataGridCustomizationXml, XamDataGridCustomizationSet.GridLayout);
            preset.StatisticsGridConfigurationXml = maskedXamDataGridCustomizationXml;
        }
    }
    /// <summary>
    /// Applies a grid layout while keeping the grid's current sorting and filters, and falls back
    /// to the current customizations if loading fails.
    /// </summary>
    private void CustomMetricsStatisticsGridLayoutRestoreCurrentStateFromPreset(CustomMetricsStatisticsGridLayoutPreset preset)
    {
        if (TryRequestStatisticsXamDataGrid(out var xamDataGrid))
        {
            var xamDataGridCurrentCustomizationXml = xamDataGrid.SaveCustomizations(true);
            
            try
            {
                var maskedXamDataGridCustomizationXml = PrepareXamDataGridCustomizationXml(preset.StatisticsGridConfigurationXml, XamDataGridCustomizationSet.GridLayout, xamDataGridCurrentCustomizationXml);
                xamDataGrid.LoadCustomizations(maskedXamDataGridCustomizationXml);
            }
            catch (Exception)
            {
                xamDataGrid.LoadCustomizations(xamDataGridCurrentCustomizationXml);
            }
        }
    }
    
    /// <summary>
    /// Selects which children of the fieldLayout element a preset kind owns: DisplayPresets owns
    /// sortedFields and recordFilters, and GridLayout owns all other children.
    /// </summary>
    private enum XamDataGridCustomizationSet
    {
        DisplayPresets,
        GridLayout
    }
    /// <summary>
    /// Returns xmlToPrepare with the children its preset kind does not own removed from the first
    /// fieldLayout element. When currentXml is given, those same kinds of children are copied in
    /// from currentXml's first fieldLayout. For GridLayout, a preset's column settings stay while
    /// its sortedFields and recordFilters are replaced by the grid's current ones.
    /// </summary>
    private string PrepareXamDataGridCustomizationXml(string xmlToPrepare, XamDataGridCustomizationSet customizationSet, string? currentXml = null)
    {
        try
        {
            // A parse error here or on currentXml falls through to the catch, which returns the
            // input unchanged.
            var document = XDocument.Parse(xmlToPrepare);
            if (document.Root is null)
            {
                return xmlToPrepare;
            }
            
            // isPartToRemove is true for the parts this preset kind does not own; element names
            // are compared without case.
            Func<XElement, bool> isPartToRemove = customizationSet switch
                                {
                                    XamDataGridCustomizationSet.DisplayPresets => (XElement x) => !x.Name.LocalName.EqualsAnyOfIgnoringCase("sortedFields", "recordFilters"),
                                    XamDataGridCustomizationSet.GridLayout => (XElement x) => x.Name.LocalName.EqualsAnyOfIgnoringCase("sortedFields", "recordFilters"),
                                    _ => throw new ArgumentOutOfRangeException(nameof(customizationSet), customizationSet, null)
                                };
            
            // Descendants with a plain name matches only fieldLayout elements without an XML
            // namespace; without such an element nothing is removed or added.
            var fieldLayoutElement = document.Root.Descendants("fieldLayout").FirstOrDefault();
            var descendantsToRemove = fieldLayoutElement?.Elements().Where(isPartToRemove).ToList();
            descendantsToRemove ??= new List<XElement>();
            foreach (var toRemove in descendantsToRemove)
            {
                toRemove.Remove();
            }
            
            if (!string.IsNullOrEmpty(currentXml))
            {
                var currentXmlRootElement = XDocument.Parse(currentXml).Root;
                var currentTargetParentElement = currentXmlRootElement?.Descendants("fieldLayout").FirstOrDefault();
                var currentSubElementsToMask = currentTargetParentElement?.Elements().Where(isPartToRemove).ToList();
                currentSubElementsToMask ??= new List<XElement>();
                foreach (var elementToMask in currentSubElementsToMask)
                {
                    // Adding an element that already belongs to another tree adds a copy of it to
                    // this document.
                    fieldLayoutElement?.Add(elementToMask);
                }
            }
            
            return document.ToString();
        }
        catch (Exception)
        {
            return xmlToPrepare;
        }
    }
    
    
    
    public Command FitChartScaleAndZoomCommand
    {
        get
        {
            // The can-execute function always returns true.
            return this.fitChartScaleAndZoomCommand ??= new Command(FitChartScaleAndZoom, () => true);
        }
    }
    
    /// <summary>
    /// Resets the main chart's scale and zoom through the behaviour the chart view hands out; does
    /// nothing when no view answers.
    /// </summary>
    public void FitChartScaleAndZoom()
    {
        if (!TryRequestXamDataChartZoomAndPanBehavior(out var requestedBehavior))
        {
            return;
        }
        
        requestedBehavior.ResetScalingAndZoom();
    }
    
    /// <summary>
    /// Same request pattern as for the statistics grid, here raised through
    /// XamDataChartZoomAndPanBehaviorRequestFromMainChartView.
    /// </summary>
    private bool TryRequestXamDataChartZoomAndPanBehavior([MaybeNullWhen(false)] out XamDataChartZoomAndPanBehavior requestedBehavior)
    {
        var requestEventArgs = new RequestXamDataChartZoomAndPanBehaviorEventArgs();
        XamDataChartZoomAndPanBehaviorRequestFromMainChartView?.Invoke(this, requestEventArgs);
        requestedBehavior = requestEventArgs.RequestedBehavior;
        return requestedBehavior is not null;
    }
    public event EventHandler<RequestXamDataChartZoomAndPanBehaviorEventArgs>? XamDataChartZoomAndPanBehaviorRequestFromMainChartView;
    public class RequestXamDataChartZoomAndPanBehaviorEventArgs : EventArgs
    {
        public XamDataChartZoomAndPanBehavior? RequestedBehavior { get; set; }
    }
    
    public ICatelCommand TestCommand
    {
        get
        {
            return this.testCommand ??= new TaskCommand<string>(Test);
        }
    }
    /// <summary>
    /// Dispatches on the parameter text, and unknown values do nothing. The fixed periods load with
    /// full replacement.
    /// </summary>
    private async Task Test(string param)
    {
        switch (param)
        {
            case "ClearAll":

                this.ContentViewModel.ClearAll();
                break;

            case "ClearMetrics":

                this.ContentViewModel.ClearMetrics();
                break;

            case "LoadYear2020":

                await this.Load(this.year2020, replaceExistingMetrics: true);
                break;

            case "LoadFiveYears":

                await this.Load(this.fiveYears, replaceExistingMetrics: true);
                break;

            case "LoadJuly2020":

                await this.Load(this.july2020, replaceExistingMetrics: true);
                break;

            case "LoadJuly4th2020":

                await this.Load(this.july4th2020, replaceExistingMetrics: true);
                break;

            case "LoadJuly4thTo5th2020":

                await this.Load(this.july4thTo5th2020, replaceExistingMetrics: true);
                break;
            
            case "UpdateAverages":
                
                {
                    // The wait cursor covers the aggregation run, and the message box appears only
                    // after it finishes.
                    Mouse.OverrideCursor = Cursors.Wait;
                    await MetricAggregation.UpdateAllAggregatedMetrics();
                    Mouse.OverrideCursor = null;
                    WpfMessageBox.Show("All metrics aggregated.", "Metric aggregation", MessageBoxButton.OK);
                }
                break;
            
            case "EditGridPreferences":
                
                {
                    PropertyEditor.Show(MetricStatisticsGridPreferencesProvider.Get.Instance);
                }
                break;
            case "OpenServerStatusWindow":
                {
                    ServerStatusWindow.ShowAsNewWindow();
                }
                break;
        }
    }
}
