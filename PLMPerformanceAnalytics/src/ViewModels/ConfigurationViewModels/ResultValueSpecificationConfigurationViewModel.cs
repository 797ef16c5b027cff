/*
 * Exposes the editable fields of a ResultValueSpecification entity as bindable properties, grouped
 * into unit naming, selection, axis and valid-range categories. Every property reads straight from
 * Entity, and its setter writes straight back, so this class keeps no value of its own. Each
 * setter first compares the new value with the current one and returns early when they match, so a
 * notification is raised only for a real change. The category, display name and description
 * attributes label each property for a property editor. GetDataGridFields lists the same twelve
 * properties as grid fields.
 */
namespace PLMPerformanceAnalytics.ViewModels.ConfigurationViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using PLMPerformanceAnalytics.Data;
    using PLMPerformanceAnalytics.Model.Configuration;

    public class ResultValueSpecificationConfigurationViewModel
        : ConfigurationEntityViewModel<ResultValueSpecification, ResultValueSpecificationConfigurationViewModel>
    {
        /// <summary>
        /// These four strings are shared by the Category attributes below, and properties with the
        /// same string are grouped together, so changing one here renames a whole group at once.
        /// </summary>
        private const string UnitNamingCategory = "Unit naming";
        private const string SelectionCategory = "Selection";
        private const string AxisPropertiesCategory = "Axis properties";
        private const string ValidResultValueRangeCategory = "Valid result value range";

        /// <summary>
        /// Wraps the entity returned by Repository&lt;ResultValueSpecification&gt;.CreateNew, so a
        /// view model made with no arguments still has an Entity to read and write.
        /// </summary>
        public ResultValueSpecificationConfigurationViewModel()
            : base(Repository<ResultValueSpecification>.CreateNew())
        {
        }

        /// <summary>
        /// Wraps the given entity itself, so edits made through these properties land directly in
        /// that same object.
        /// </summary>
        public ResultValueSpecificationConfigurationViewModel(ResultValueSpecification entity)
            : base(entity)
        {
        }

        [Category(UnitNamingCategory)]
        [DisplayName("Unit Name")]
        [Description("The name of the unit, e.g. \"Seconds\" or \"Count\"")]
        public string UnitName
        {
            get { return this.Entity.UnitName; }
            set
            {
                // The ordinal comparison is case sensitive, so changing "Sec" to "sec" counts as a
                // change and raises a notification. Setting null over null does not, while null
                // and an empty string count as different.
                if (string.Equals(this.UnitName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.UnitName = value;

                // The notification is raised only after the entity is updated, so a listener that
                // reads UnitName back sees the new value.
                this.OnPropertyChanged(nameof(UnitName));
            }
        }

        [Category(UnitNamingCategory)]
        [DisplayName("Short Name")]
        [Description("An abbreviation of the units name, e.g. \"sec\" or \"ct.\"")]
        public string UnitShortName
        {
            get { return this.Entity.UnitShortName; }
            set
            {
                // Uses the same ordinal, case-sensitive check as UnitName, so only a differing
                // string reaches the entity and raises a notification.
                if (string.Equals(this.UnitShortName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.UnitShortName = value;

                this.OnPropertyChanged(nameof(UnitShortName));
            }
        }

        [Category(UnitNamingCategory)]
        [DisplayName("Symbol")]
        [Description("A symbolic name for the unit, e.g. \"s\" or \"n\"")]
        public string UnitSymbol
        {
            get { return this.Entity.UnitSymbol; }
            set
            {
                // Uses the same ordinal check again: "S" and "s" are different symbols here.
                if (string.Equals(this.UnitSymbol, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.UnitSymbol = value;

                this.OnPropertyChanged(nameof(UnitSymbol));
            }
        }

        [Category(SelectionCategory)]
        [DisplayName("Sort Order")]
        [Description("Specifies the order in which the result value specification will be displayed to the user.")]
        public int SortOrder
        {
            get { return this.Entity.SortOrder; }
            set
            {
                // Only equality is checked, so any int, including a negative one or a value
                // another specification already uses, is stored as given.
                if (this.SortOrder == value)
                {
                    return;
                }

                this.Entity.SortOrder = value;

                this.OnPropertyChanged(nameof(SortOrder));
            }
        }

        [Category(SelectionCategory)]
        [DisplayName("Is Default")]
        [Description("The first result value specification specified as default will be preset on application start.")]
        public bool IsDefault
        {
            get { return this.Entity.IsDefault; }
            set
            {
                // The setter changes only this entity and leaves other specifications alone, so
                // several can be marked default at the same time.
                if (this.IsDefault == value)
                {
                    return;
                }

                this.Entity.IsDefault = value;

                this.OnPropertyChanged(nameof(IsDefault));
            }
        }

        [Category(AxisPropertiesCategory)]
        [DisplayName("Axis label")]
        [Description("A describing text for the YAxis.")]
        public string AxisLabel
        {
            get { return this.Entity.AxisLabel; }
            set
            {
                // Uses ordinal equality, so a label that differs only in letter case or in
                // trailing spaces is written and announced.
                if (string.Equals(this.AxisLabel, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.Entity.AxisLabel = value;

                this.OnPropertyChanged(nameof(AxisLabel));
            }
        }

        [Category(AxisPropertiesCategory)]
        [DisplayName("Axis location")]
        [Description("Specifies on which side of the chart the axis is located.")]
        public AxisLocation AxisLocation
        {
            get { return this.Entity.AxisLocation; }
            set
            {
                // The enum values are compared with ==, so setting the same location again raises
                // no notification.
                if (this.AxisLocation == value)
                {
                    return;
                }

                this.Entity.AxisLocation = value;

                this.OnPropertyChanged(nameof(AxisLocation));
            }
        }

        [Category(AxisPropertiesCategory)]
        [DisplayName("Min value")]
        [Description("The minimum value of the Axis (lower values will be outside the visible chart area).\nIf omitted, the minimum axis value will be the minimum of all values to be rendered.")]
        public float? AxisMinValue
        {
            get { return this.Entity.AxisMinValue; }
            set
            {
                // Nullable.Equals treats two nulls as equal and null against a value as different.
                // Clearing a minimum of 0 back to null is therefore a change, as is setting it
                // from null to 0.
                if (Nullable.Equals(this.AxisMinValue, value))
                {
                    return;
                }

                this.Entity.AxisMinValue = value;

                this.OnPropertyChanged(nameof(AxisMinValue));
            }
        }

        [Category(AxisPropertiesCategory)]
        [DisplayName("Max value")]
        [Description("The maximum value of the Axis (higher values will be outside the visible chart area).\nIf omitted, the maximum axis value will be the maximum of all values to be rendered.")]
        public float? AxisMaxValue
        {
            get { return this.Entity.AxisMaxValue; }
            set
            {
                // Nothing here compares the maximum with AxisMinValue, so a maximum of 5 below a
                // minimum of 10 is stored as given.
                if (Nullable.Equals(this.AxisMaxValue, value))
                {
                    return;
                }

                this.Entity.AxisMaxValue = value;

                this.OnPropertyChanged(nameof(AxisMaxValue));
            }
        }

        [Category(AxisPropertiesCategory)]
        [DisplayName("Value increment")]
        [Description("Specifies the gap width between value labels on the axis.\n" +
                     " Will automatically be set to a suitable value if omitted.")]
        public float? AxisValueIncrement
        {
            get { return this.Entity.AxisValueIncrement; }
            set
            {
                // No relation to the axis range is enforced, so a zero or negative increment is
                // also stored unchanged.
                if (Nullable.Equals(this.AxisValueIncrement, value))
                {
                    return;
                }

                this.Entity.AxisValueIncrement = value;

                this.OnPropertyChanged(nameof(AxisValueIncrement));
            }
        }

        [Category(ValidResultValueRangeCategory)]
        [DisplayName("Valid minimum")]
        [Description("The minimum for the range of valid values (lower values will not be displayed or included in calculations).\nIf omitted, the minimum axis value will be the minimum of all values to be rendered.")]
        public float? ValidMinResultValue
        {
            get { return this.Entity.ValidMinResultValue; }
            set
            {
                // Nothing checks that ValidMinResultValue stays below ValidMaxResultValue. For
                // example, 10 and 5 are both stored as given.
                if (Nullable.Equals(this.ValidMinResultValue, value))
                {
                    return;
                }

                this.Entity.ValidMinResultValue = value;

                this.OnPropertyChanged(nameof(ValidMinResultValue));
            }
        }

        [Category(ValidResultValueRangeCategory)]
        [DisplayName("Valid Maximum")]
        [Description("The maximum value of the Axis (higher values will not be displayed or included in calculations).\nIf omitted, the maximum axis value will be the maximum of all values to be rendered.")]
        public float? ValidMaxResultValue
        {
            get { return this.Entity.ValidMaxResultValue; }
            set
            {
                // Uses the same null-aware comparison as the minimum, so switching between null
                // and a value always raises a notification.
                if (Nullable.Equals(this.ValidMaxResultValue, value))
                {
                    return;
                }

                this.Entity.ValidMaxResultValue = value;

                this.OnPropertyChanged(nameof(ValidMaxResultValue));
            }
        }

        /// <summary>
        /// Produces one (field, category) pair per property, in the order yielded. A property left
        /// out here gets no grid column. Each property is named by a lambda, not by a string.
        /// </summary>
        protected static IEnumerable<(Infragistics.Windows.DataPresenter.Field field, string category)> GetDataGridFields()
        {
            // Because this is an iterator, the pairs are built only as the sequence is enumerated.
            // Each new enumeration calls CreateDataGridFieldForProperty again for all twelve
            // properties.
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.UnitName);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.UnitShortName);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.UnitSymbol);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.SortOrder);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.IsDefault);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.AxisLabel);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.AxisLocation);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.AxisMinValue);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.AxisMaxValue);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.AxisValueIncrement);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.ValidMinResultValue);
            yield return CreateDataGridFieldForProperty((ResultValueSpecificationConfigurationViewModel p) => p.ValidMaxResultValue);
        }
    }
}
