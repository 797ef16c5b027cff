/*
 * Wraps an Event entity for editing in a configuration grid. Each property reads and writes the
 * entity, skips equal values and raises change notifications. The begin and end timestamps are
 * stored in UTC and shown in the main view model's view time zone. A weak subscription re-raises
 * both timestamps when that zone changes, so the grid redisplays them. GetDataGridFields describes
 * the grid columns, including combo boxes over the measurement profile and metric series caches
 * and a cell coloured by the related metric serie.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using PLMPerformanceAnalytics.Data;
using static PLMPerformanceAnalytics.Data.All;
using PLMPerformanceAnalytics.Model;
using PLMPerformanceAnalytics.Model.Configuration;
using PLMPerformanceAnalytics.Model.Data;
using PLMPerformanceAnalytics.Behaviors;
using PLMPerformanceAnalytics.Views;

namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    public class EventConfigurationViewModel : ConfigurationEntityViewModel<Event, EventConfigurationViewModel>
    {

        #region Constructors

        /// <summary>
        /// The parameterless constructor wraps a freshly created entity, and both constructors
        /// subscribe to view time zone changes.
        /// </summary>
        public EventConfigurationViewModel() : base(Repository<Event>.CreateNew())
        {
            TrackViewTimeZoneChanges();
        }

        public EventConfigurationViewModel(Event entity) : base(entity)
        {
            TrackViewTimeZoneChanges();
        }
        

        #endregion

        #region Custom Properties

        /// <summary>
        /// With no main view model, timestamps are shown in UTC, so the getters below still return
        /// a value.
        /// </summary>
        private TimeZoneInfo ViewTimeZone => MainViewModel.MainInstance?.ViewTimeZone ?? TimeZoneInfo.Utc;

        #endregion

        #region MainViewModel


        private void TrackViewTimeZoneChanges()
        {
            // Only subscribes if the main view model already exists at construction; a view model
            // built earlier never receives zone changes.
            if (MainViewModel.MainInstance == null) return;
            // The weak event manager does not keep this view model alive through the subscription,
            // and the handler fires only for ViewTimeZone changes.
            PropertyChangedEventManager.AddHandler(MainViewModel.MainInstance, MainViewModelPropertyChangedHandler, nameof(MainViewModel.ViewTimeZone));
        }

        /// <summary>
        /// Re-raises the change under this view model's ViewTimeZone name and for the converted timestamps.
        /// </summary>
        private void MainViewModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ViewTimeZone));
            OnPropertyChanged(nameof(BeginTimestamp));
            OnPropertyChanged(nameof(EndTimestamp));
        }

        #endregion

        #region Entity related properties

        [Category("")]
        [DisplayName("Visible")]
        [Description("Visibility of this event.\nIf true this event will be displayed for selection and when the according period of time is in range.")]
        public bool IsVisible
        {
            get => Entity.IsVisible;
            set
            {
                // The equality guard avoids raising PropertyChanged, and the grid churn that
                // follows, when the same value is written back.
                if (IsVisible == value) return;
                Entity.IsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        [Category("")]
        [DisplayName("Begin date/time")]
        [Description("Timestamp when the event has started (in current view timezone).")]
        public DateTime BeginTimestamp
        {
            // The getter converts on every read, so the displayed value always follows the current
            // view time zone, while the entity keeps UTC.
            get => TimeZoneInfo.ConvertTimeFromUtc(Entity.BeginTimestampUtc, ViewTimeZone);
            set
            {
                if (DateTime.Equals(BeginTimestamp, value)) return;
                // Moving the begin shifts the end by the same delta, so the duration is kept; for
                // example, with begin 10:00 and end 12:00 UTC, setting begin to 11:00 UTC gives a
                // delta of +1h and an end of 13:00.
                var beginDateTimeUtc = TimeZoneInfo.ConvertTimeToUtc(value, ViewTimeZone);
                var deltaTimeSpan = beginDateTimeUtc - Entity.BeginTimestampUtc;
                if (deltaTimeSpan.Ticks != 0)
                {
                    Entity.BeginTimestampUtc = beginDateTimeUtc;
                    Entity.EndTimestampUtc = Entity.EndTimestampUtc.Add(deltaTimeSpan);
                }
                // End is notified as well, because the begin change has shifted it.
                OnPropertyChanged(nameof(EndTimestamp));
                OnPropertyChanged(nameof(BeginTimestamp));
            }
        }

        [Category("")]
        [DisplayName("End date/time")]
        [Description("Timestamp when the event has ended (in current view timezone).")]
        public DateTime EndTimestamp
        {
            get => TimeZoneInfo.ConvertTimeFromUtc(Entity.EndTimestampUtc, ViewTimeZone);
            set
            {
                if (DateTime.Equals(EndTimestamp, value)) return;
                // Only the end moves; the begin stays as it was, so this setter changes the
                // duration.
                Entity.EndTimestampUtc = TimeZoneInfo.ConvertTimeToUtc(value, ViewTimeZone);
                OnPropertyChanged(nameof(EndTimestamp));
            }
        }

        [Category("")]
        [DisplayName("Recorded by")]
        [Description("Name of the user or process who recorded this event.")]
        public string RecordedBy
        {
            get => Entity.RecordedBy;
            set
            {
                // The ordinal comparison treats a case-only change such as "admin" to "Admin" as a
                // real change and stores it.
                if (string.Equals(RecordedBy, value, StringComparison.Ordinal)) return;
                Entity.RecordedBy = value;
                OnPropertyChanged(nameof(RecordedBy));
            }
        }

        [Category("")]
        [DisplayName("Color")]
        [Description("Color of this event.")]
        public string Color
        {
            get => Entity.Color;
            set
            {
                if (string.Equals(Color, value, StringComparison.Ordinal)) return;
                Entity.Color = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        [Category("")]
        [DisplayName("Rel.to Profile")]
        [Description("Specifies in which measurement profile this event is valid.\nIf not specified, the event will be valid in all profiles.")]
        public MeasurementProfile? RelatedToMeasurementProfile
        {
            get => Entity.RelatedToMeasurementProfile;
            set
            {
                // The static object.Equals handles null on either side and otherwise uses the
                // type's own Equals.
                if (Equals(RelatedToMeasurementProfile, value)) return;
                Entity.RelatedToMeasurementProfile = value;
                OnPropertyChanged(nameof(RelatedToMeasurementProfile));
            }
        }

        [Category("")]
        [DisplayName("Rel.to Metric Serie")]
        [Description("Specifies in which metric serie this event is valid.\nIf not specified, the event will be valid in all metric series.")]
        public MetricSerie? RelatedToMetricSerie
        {
            get => Entity.RelatedToMetricSerie;
            set
            {
                if (Equals(RelatedToMetricSerie, value)) return;
                Entity.RelatedToMetricSerie = value;
                OnPropertyChanged(nameof(RelatedToMetricSerie));
            }
        }

        #endregion

        #region Data Grid Configuration

        /// <summary>
        /// The new modifier hides the base class's static member of the same signature.
        /// </summary>
        protected new static IEnumerable<(Field field, string category)> GetDataGridFields()
        {
            yield return CreateDataGridFieldForProperty(p => p.IsVisible);

            // The explicit DateTimeField skips the builder's type selection; the callback then
            // sets a date-and-time mask, a wrap-around spin editor and a fixed width of 150
            // pixels.
            yield return BuildDataGridFieldForProperty(p => p.BeginTimestamp).Create<DateTimeField>(f =>
            {
                f.Mask = "{date} {time}";
                f.EditorStyle = XamDateTimeSelectiveSpinBehavior.GetAsStyle(wrapAround: true);
                f.Width = new FieldLength(150, FieldLengthUnitType.Pixel);
            });
            yield return BuildDataGridFieldForProperty(p => p.EndTimestamp).Create<DateTimeField>(f =>
            {
                f.Mask = "{date} {time}";
                f.EditorStyle = XamDateTimeSelectiveSpinBehavior.GetAsStyle(wrapAround: true);
                f.Width = new FieldLength(150, FieldLengthUnitType.Pixel);
            });

            yield return CreateDataGridFieldForProperty(p => p.RecordedBy);

            yield return BuildDataGridFieldForProperty(p => p.Color).Create<ColorSelectField>();

            // The property is not an enum and an items binding is set, so the builder makes a
            // list-limited combo box bound to a sorted view of the profile cache.
            yield return BuildDataGridFieldForProperty(p => p.RelatedToMeasurementProfile)
                .WithAllItemsBinding(MeasurementProfiles)
                .Create();

            // Yields "RelatedToMetricSerie.Color"; the builder prefixes it with "DataItem." so
            // each cell's colour follows its own row's related serie.
            const string colorDataItemPropertyPath = nameof(Event.RelatedToMetricSerie) + "." + nameof(MetricSerie.Color);
            yield return BuildDataGridFieldForProperty(p => p.RelatedToMetricSerie)
                .WithAllItemsBinding(MetricSeries)
                .BindToMetricSerieColor(colorDataItemPropertyPath)
                .Create();
        }

        #endregion

    }
}
