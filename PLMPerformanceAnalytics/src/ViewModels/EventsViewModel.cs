/*
 * Lists events for display, loaded either from the session's event repository for a measurement
 * profile (constructor, then InitializeAsync) or from a given sequence in the local time zone. The
 * list is exposed read-only, and its default collection view is sorted by view begin time, newest
 * first. Selection arrives from XAML as an object array and is narrowed to EventViewModel items.
 * Each change re-evaluates a command that builds a whole-day UTC period covering the selection and
 * hands it to a replaceable callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Valsalor.Library.Extensions.Core;
using PLMPerformanceAnalytics.Data.Repositories;
using PLMPerformanceAnalytics.Model.Configuration;
using System;
using PLMPerformanceAnalytics.Data;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Data;
using Catel.MVVM;
using TimeZoneInfo = System.TimeZoneInfo;

namespace PLMPerformanceAnalytics.ViewModels;

public class EventsViewModel : ViewModelBase
{
    private readonly TimeZoneInfo viewTimeZone;

    private ReadOnlyObservableCollection<EventViewModel>? events;

    private EventViewModel[] selectedEvents = System.Array.Empty<EventViewModel>();

    /// <summary>
    /// Task.FromResult returns an already finished task, so running the command before a callback
    /// is set does nothing.
    /// </summary>
    private Func<PeriodOfTime, Task> loadPeriodOfTimeRequestCallback = Task.FromResult<PeriodOfTime>;

    public MeasurementProfile MeasurementProfile { get; }

    #region Constructors

    /// <summary>
    /// With this constructor, Events stays null until InitializeAsync has finished.
    /// </summary>
    public EventsViewModel(MeasurementProfile measurementProfile, TimeZoneInfo viewTimeZone)
    {
        this.MeasurementProfile = measurementProfile;
        this.viewTimeZone = viewTimeZone;
    }
             
    public async Task InitializeAsync()
    {
        // Asks only for visible events of this profile, with no time-period limit.
        var conditions = new EventsRepository.GetByConditions(IsVisible: true, this.MeasurementProfile, true, PeriodOfTime: null);
        var eventEntities = await Session.GetContext().Events.GetBy(conditions);
        this.InitializeEvents(eventEntities);
    }

    public EventsViewModel(IEnumerable<Event> eventEntities)
    {
        this.viewTimeZone = System.TimeZoneInfo.Local;
        this.InitializeEvents(eventEntities);
    }
    
    #endregion

    
    #region Initialize

    private void InitializeEvents(IEnumerable<Event> eventEntities)
    {
        // Each event gets its own VisualStateViewModel, so visual state is not shared between
        // events.
        var eventViewModels = new ReadOnlyObservableCollection<EventViewModel>(new ObservableCollection<EventViewModel>(eventEntities.Select(x => new EventViewModel(x, this.viewTimeZone, new VisualStateViewModel()))));
        // The sort goes on the default view rather than the collection, so controls bound to
        // Events see newest-first order while the underlying order is unchanged.
        System.Windows.Data.CollectionViewSource.GetDefaultView(eventViewModels).SortDescriptions.Add(new System.ComponentModel.SortDescription(nameof(EventViewModel.BeginViewTimestamp), System.ComponentModel.ListSortDirection.Descending));
        this.Events = eventViewModels;
    }
    #endregion
        

    #region Binding properties


    public ReadOnlyObservableCollection<EventViewModel>? Events
    {
        get { return events; }
        private set
        {
            if (Equals(this.Events, value))
            {
                return;
            }

            events = value;
            OnPropertyChanged(nameof(Events));
        }
    }

    /// <summary>
    /// For internal use only (by xaml PropertyBinding). It should not be exposed to users.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public object[] SelectedEventsObjects
    {
        get
        {
            return this.SelectedEvents.Cast<object>().ToArray();
        }
        set
        {
            if (Equals(this.SelectedEventsObjects, value))
            {
                return;
            }

            // Items that are not EventViewModel are dropped, and a null value becomes an empty
            // selection.
            this.SelectedEvents = value?.OfType<EventViewModel>().ToArray() ?? Array.Empty<EventViewModel>();
            OnPropertyChanged(nameof(SelectedEventsObjects));
        }
    }
            
    public EventViewModel[] SelectedEvents
    {
        get { return selectedEvents; }
        set
        {
            if (Equals(this.SelectedEvents, value))
            {
                return;
            }

            selectedEvents = value;
            // The command's property is notified and its CanExecute re-evaluated, so buttons
            // enable or disable as soon as the selection changes.
            OnPropertyChanged(nameof(SelectedEventsObjects));
            OnPropertyChanged(nameof(LoadPeriodOfTimeFromSelectedEventsCommand));
            this.OnSelectedEventsChanged();
            OnPropertyChanged(nameof(SelectedEvents));            
        }
    }

    private void OnSelectedEventsChanged()
    {
        loadPeriodOfTimeFromSelectedEventsCommand?.RaiseCanExecuteChanged();
    }
    #endregion
    

    #region Commands

    private TaskCommand? loadPeriodOfTimeFromSelectedEventsCommand;
    
    /// <summary>
    /// Built on first access. It can run only while at least one event is selected.
    /// </summary>
    public ICommand LoadPeriodOfTimeFromSelectedEventsCommand => loadPeriodOfTimeFromSelectedEventsCommand ??= new TaskCommand(
        execute: ()=>this.LoadPeriodOfTimeFromSelectedEvents(),
        canExecute: ()=>this.SelectedEvents.Length != 0);
    
    private async Task LoadPeriodOfTimeFromSelectedEvents()
    {
        // For example, events running from day 3 at 14:00 to day 5 at 09:00 and from day 4 at
        // 08:00 to day 6 at 10:00 give a begin of day 3 at 00:00 and an end at the last moment of
        // day 6.
        var beginDate = this.SelectedEvents.Select(x => x.BeginUtcTimestamp).Min().Date; // set begin to the very beginning of the first item
        var endDate = this.SelectedEvents.Select(x => x.EndUtcTimestamp).Max().Date.AsEndOfDayDateTime(); // set end to the very end of the last day's millisecond

        // The period is in UTC whatever the view zone is, matching the UTC timestamps used above.
        var periodOfTime = new PeriodOfTime(beginDate, endDate, TimeZoneInfoSource.UtcTimeZoneInfo);
        await this.LoadPeriodOfTimeRequestCallback(periodOfTime);
    }
    
    /// <summary>
    /// A callback for loading a specific period of time into the UI (main window) by using the given <see cref="PeriodOfTime"/>.    
    /// </summary>
    /// <value>
    /// The load period of time for usage invocation callback.
    /// </value>
    public Func<PeriodOfTime, Task> LoadPeriodOfTimeRequestCallback
    {
        get { return this.loadPeriodOfTimeRequestCallback; }
        set
        {
            if (Equals(this.LoadPeriodOfTimeRequestCallback, value))
            {
                return;
            }

            this.loadPeriodOfTimeRequestCallback = value;
            this.OnPropertyChanged(nameof(LoadPeriodOfTimeRequestCallback));
        }
    }
    #endregion
}
