/*
 * Turns each data item into a strip annotation that spans a value range on the targeted axis and
 * runs without bound along the other axis. Five columns (start value, end value, and start, end
 * and center labels) are registered on the fast items source: OnItemsSourceChanged moves them from
 * the old source to the new one, and PropertyUpdatedOverride re-registers a column when its member
 * path changes. A change of column or display mode calls DirtyAnnotation. GenerateAnnotationShape
 * then fills the DataAnnotationItem at an index with four corner shape points and one center label
 * point. Each display mode applies only to the targeted axis, and the other axis gets Never.
 */
using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Controls.Charts // DataAnnotationStripLayer
{
    /// <summary>
    /// A Strip layer, which targets a value range on an axis, highlighting a span perpendicular to that axis.
    /// </summary>
    public class DataAnnotationStripLayer : DataAnnotationRangeLayer
    {
        #region Members

        #region StartValueMemberPath


        /// <summary>
        /// Each of these name constants is used twice: as the name of its registered dependency
        /// property, and as a case key in PropertyUpdatedOverride. Renaming one without the other
        /// stops that property from reaching its switch case.
        /// </summary>
        internal const string StartValueMemberPathPropertyName = "StartValueMemberPath";

        /// <summary>
        /// Identifies the <see cref="StartValueMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartValueMemberPathProperty = DependencyProperty.Register(StartValueMemberPathPropertyName, typeof(string), typeof(DataAnnotationStripLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(StartValueMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // StartValueMemberPath


        #region StartValueColumn


        /// <summary>
        /// Backing field for StartValueColumn. Assign through the property, not this field, so the
        /// change raises StartValueColumnPropertyName and the annotation is dirtied.
        /// </summary>
        private Infragistics.IFastItemColumn<double> _StartValueColumn;

        /// <summary>
        /// No dependency property is registered for this name. It is only the key the
        /// StartValueColumn setter raises and PropertyUpdatedOverride matches.
        /// </summary>
        internal const string StartValueColumnPropertyName = "StartValueColumn";

        #endregion // StartValueColumn


        #region StartLabelMemberPath


        /// <summary>
        /// Name for the start label path. A change re-registers StartLabelColumn when an items
        /// source is present.
        /// </summary>
        internal const string StartLabelMemberPathPropertyName = "StartLabelMemberPath";

        /// <summary>
        /// Identifies the <see cref="StartLabelMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartLabelMemberPathProperty = DependencyProperty.Register(StartLabelMemberPathPropertyName, typeof(string), typeof(DataAnnotationStripLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(StartLabelMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // StartLabelMemberPath


        #region StartLabelColumn


        /// <summary>
        /// Backing field for StartLabelColumn. It is null until an items source is set and after
        /// that source is removed.
        /// </summary>
        private Infragistics.IFastItemColumn<object> _StartLabelColumn;

        /// <summary>
        /// Raised by the StartLabelColumn setter, and handled by the DirtyAnnotation case.
        /// </summary>
        internal const string StartLabelColumnPropertyName = "StartLabelColumn";

        #endregion // StartLabelColumn


        #region StartLabelDisplayMode


        /// <summary>
        /// The start label display mode defaults to Auto. GenerateAnnotationShape reads it when it
        /// builds the start corner point, so a change only needs the annotation dirtied.
        /// </summary>
        internal const string StartLabelDisplayModePropertyName = "StartLabelDisplayMode";

        /// <summary>
        /// Identifies the <see cref="StartLabelDisplayMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StartLabelDisplayModeProperty = DependencyProperty.Register(StartLabelDisplayModePropertyName, typeof(DataAnnotationDisplayMode), typeof(DataAnnotationStripLayer), new PropertyMetadata(DataAnnotationDisplayMode.Auto, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(StartLabelDisplayModePropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // StartLabelDisplayMode


        #region EndValueMemberPath


        /// <summary>
        /// Name for the end value path, which supplies the far edge of the strip.
        /// </summary>
        internal const string EndValueMemberPathPropertyName = "EndValueMemberPath";

        /// <summary>
        /// Identifies the <see cref="EndValueMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndValueMemberPathProperty = DependencyProperty.Register(EndValueMemberPathPropertyName, typeof(string), typeof(DataAnnotationStripLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(EndValueMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // EndValueMemberPath


        #region EndValueColumn


        /// <summary>
        /// Backing field for EndValueColumn. While it is null, or when it yields NaN, the end value
        /// is copied from the start value.
        /// </summary>
        private Infragistics.IFastItemColumn<double> _EndValueColumn;

        /// <summary>
        /// Raised by the EndValueColumn setter.
        /// </summary>
        internal const string EndValueColumnPropertyName = "EndValueColumn";

        #endregion // EndValueColumn


        #region EndLabelMemberPath


        /// <summary>
        /// Name for the end label path.
        /// </summary>
        internal const string EndLabelMemberPathPropertyName = "EndLabelMemberPath";

        /// <summary>
        /// Identifies the <see cref="EndLabelMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndLabelMemberPathProperty = DependencyProperty.Register(EndLabelMemberPathPropertyName, typeof(string), typeof(DataAnnotationStripLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(EndLabelMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // EndLabelMemberPath


        #region EndLabelColumn


        /// <summary>
        /// Backing field for EndLabelColumn.
        /// </summary>
        private Infragistics.IFastItemColumn<object> _EndLabelColumn;

        /// <summary>
        /// Raised by the EndLabelColumn setter.
        /// </summary>
        internal const string EndLabelColumnPropertyName = "EndLabelColumn";

        #endregion // EndLabelColumn


        #region EndLabelDisplayMode


        /// <summary>
        /// The end label display mode also defaults to Auto, matching the start label.
        /// </summary>
        internal const string EndLabelDisplayModePropertyName = "EndLabelDisplayMode";

        /// <summary>
        /// Identifies the <see cref="EndLabelDisplayMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EndLabelDisplayModeProperty = DependencyProperty.Register(EndLabelDisplayModePropertyName, typeof(DataAnnotationDisplayMode), typeof(DataAnnotationStripLayer), new PropertyMetadata(DataAnnotationDisplayMode.Auto, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(EndLabelDisplayModePropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // EndLabelDisplayMode


        #region CenterLabelMemberPath


        /// <summary>
        /// Name for the center label path. The center label is read once per item and used for both
        /// axes.
        /// </summary>
        internal const string CenterLabelMemberPathPropertyName = "CenterLabelMemberPath";

        /// <summary>
        /// Identifies the <see cref="CenterLabelMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelMemberPathProperty = DependencyProperty.Register(CenterLabelMemberPathPropertyName, typeof(string), typeof(DataAnnotationStripLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(CenterLabelMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // CenterLabelMemberPath


        #region CenterLabelColumn


        /// <summary>
        /// Backing field for CenterLabelColumn.
        /// </summary>
        private Infragistics.IFastItemColumn<object> _CenterLabelColumn;

        /// <summary>
        /// Raised by the CenterLabelColumn setter.
        /// </summary>
        internal const string CenterLabelColumnPropertyName = "CenterLabelColumn";

        #endregion // CenterLabelColumn


        #region CenterLabelDisplayMode


        /// <summary>
        /// Unlike start and end, the center label display mode defaults to DataLabel.
        /// </summary>
        internal const string CenterLabelDisplayModePropertyName = "CenterLabelDisplayMode";

        /// <summary>
        /// Identifies the <see cref="CenterLabelDisplayMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelDisplayModeProperty = DependencyProperty.Register(CenterLabelDisplayModePropertyName, typeof(DataAnnotationDisplayMode), typeof(DataAnnotationStripLayer), new PropertyMetadata(DataAnnotationDisplayMode.DataLabel, (sender, e) =>
        {
            ((DataAnnotationStripLayer)sender).RaisePropertyChanged(CenterLabelDisplayModePropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // CenterLabelDisplayMode

        #endregion // Members

        #region Constructor
        /// <summary>
        /// Instantiates a new instance of the type.
        /// </summary>
        public DataAnnotationStripLayer()
        {
            // The style key is set to this exact type so that the default style for a strip layer
            // is looked up, not the style for the base layer.
            this.DefaultStyleKey = typeof(DataAnnotationStripLayer);
        }
        #endregion // Constructor



        #region Overrides
        /// <summary>
        /// Creates a new instance of the same DataAnnotationStripLayer type used as copy-constructor of objects like Brushes.
        /// </summary>
        protected override Series CreateCloneInstance()
        {
            // Returns a blank strip layer, so a clone keeps this concrete type.
            return new DataAnnotationStripLayer();
        }

        /// <summary>
        /// Rebuilds the annotation item at index in place. It reads the labels and the start and
        /// end values for that row, fills a missing value from the other one, computes the
        /// midpoint, and maps the values onto X or Y depending on the targeted axis. The result is
        /// four corner shape points and one center label point.
        /// </summary>
        protected override void GenerateAnnotationShape(int index)
        {
            // Rows that the base class rejects leave their existing item unchanged.
            if (!this.IsValidAnnotationAt(index))
            {
                return;
            }

            // The item already exists in the annotation list. It is updated here, not replaced.
            DataAnnotationItem item = this._dataAnnotations[index];

            // Fresh lists are needed because the method can run many times for the same item;
            // reusing the old lists would stack new points onto stale ones.
            item.ShapePoints = new System.Collections.Generic.List<DataAnnotationInfo>();
            item.LabelPoints = new System.Collections.Generic.List<DataAnnotationInfo>();


            // The same label is stored for X and Y. The display modes set below decide which axis
            // actually shows it.
            item.CenterLabelX = this.GetLabelAt(index, this.CenterLabelColumn);
            item.CenterLabelY = this.GetLabelAt(index, this.CenterLabelColumn);


            item.StartLabelX = this.GetLabelAt(index, this.StartLabelColumn);
            item.StartLabelY = this.GetLabelAt(index, this.StartLabelColumn);

            item.EndLabelX = this.GetLabelAt(index, this.EndLabelColumn);
            item.EndLabelY = this.GetLabelAt(index, this.EndLabelColumn);

            // xmid is NaN here and nothing assigns it before the check below, so the midpoint is
            // always computed from start and end.
            double xmid = double.NaN;
            double xstrt = this.GetValueAt(index, this.StartValueColumn);
            double xend = this.GetValueAt(index, this.EndValueColumn);

            // If only the start is missing, the start edge is copied from the end two steps below.
            // Clearing the start labels keeps a label from appearing at an edge that has no data
            // value of its own.
            if (double.IsNaN(xstrt) && !double.IsNaN(xend))
            {
                item.StartLabelX = null;
                item.StartLabelY = null;
            }
            // The mirror case: if only the end is missing, the end labels are cleared before the
            // end edge is copied from the start.
            if (!double.IsNaN(xstrt) && double.IsNaN(xend))
            {
                item.EndLabelX = null;
                item.EndLabelY = null;
            }

            // After these two fills, one present value yields a zero-width strip, for example
            // start NaN and end 12 gives 12 to 12. If both are NaN, both stay NaN and so does the
            // midpoint.
            if (double.IsNaN(xstrt))
            {
                xstrt = xend;
            }
            if (double.IsNaN(xend))
            {
                xend = xstrt;
            }
            if (double.IsNaN(xmid))
            {
                // Worked example: start 10 and end 30 give 10 + (30 - 10) / 2 = 20. Reversed
                // inputs also work: start 30 and end 10 give 30 + (-20) / 2 = 20.
                xmid = xstrt + ((xend - xstrt) / 2.0);
            }

            // For a horizontal axis the range lies on X, and Y spans negative to positive
            // infinity, so the strip covers the whole plot height. The center Y of 0 is only a
            // placeholder, since the Y display mode below is Never.
            if (this.IsTargetingHorizontalAxis)
            {
                item.ShapeStartX = xstrt;
                item.ShapeStartY = double.NegativeInfinity;
                item.ShapeEndX = xend;
                item.ShapeEndY = double.PositiveInfinity;
                item.ShapeCenterX = xmid;
                item.ShapeCenterY = 0;
            }
            else
            {
                // For a vertical axis the roles swap: the range is on Y, X spans both infinities,
                // and the center X is 0.
                item.ShapeStartX = double.NegativeInfinity;
                item.ShapeStartY = xstrt;
                item.ShapeEndX = double.PositiveInfinity;
                item.ShapeEndY = xend;
                item.ShapeCenterX = 0;
                item.ShapeCenterY = xmid;
            }



            // The corners are added in rectangle order: start, (startX, endY), end, (endX,
            // startY). For a horizontal target with start 10 and end 30 this gives (10, -inf),
            // (10, +inf), (30, +inf) and (30, -inf). Only the start and end corners carry labels
            // and colours.
            item.ShapePoints.Add(new DataAnnotationInfo()
            {
                TextColor = this.StartLabelTextColor,

                Background = this.StartLabelBackground,

                BorderColor = this.StartLabelBorderColor,
                ShapePointX = item.ShapeStart.X,
                ShapePointY = item.ShapeStart.Y,

                DataLabelX = item.StartLabelX,
                DataLabelY = item.StartLabelY,

                DataValueX = item.ShapeStart.X,
                DataValueY = item.ShapeStart.Y,

                XAxisDisplayMode = (this.IsTargetingHorizontalAxis)
                                            ? this.StartLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,
                YAxisDisplayMode = (!this.IsTargetingHorizontalAxis)
                                            ? this.StartLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,
            });
            // An unlabeled corner that connects the start edge to the end edge.
            item.ShapePoints.Add(new DataAnnotationInfo() { ShapePointX = item.ShapeStart.X, ShapePointY = item.ShapeEnd.Y });
            // The end corner takes the end label, its colours and EndLabelDisplayMode. Its data
            // values are the end coordinates, so the label sits at the end value on the targeted
            // axis.
            item.ShapePoints.Add(new DataAnnotationInfo()
            {
                TextColor = this.EndLabelTextColor,

                Background = this.EndLabelBackground,

                BorderColor = this.EndLabelBorderColor,
                ShapePointX = item.ShapeEnd.X,
                ShapePointY = item.ShapeEnd.Y,

                DataLabelX = item.EndLabelX,
                DataLabelY = item.EndLabelY,

                DataValueX = item.ShapeEnd.X,
                DataValueY = item.ShapeEnd.Y,

                XAxisDisplayMode = (this.IsTargetingHorizontalAxis)
                                           ? this.EndLabelDisplayMode
                                           : DataAnnotationDisplayMode.Never,
                YAxisDisplayMode = (!this.IsTargetingHorizontalAxis)
                                           ? this.EndLabelDisplayMode
                                           : DataAnnotationDisplayMode.Never,
            });
            // The last corner returns to the start side, so the outline closes when IsShapeClosed
            // is true.
            item.ShapePoints.Add(new DataAnnotationInfo() { ShapePointX = item.ShapeEnd.X, ShapePointY = item.ShapeStart.Y });


            // One label point at the center. Its data value on the targeted axis is the midpoint
            // (20 in the example above), and its other coordinate is the 0 placeholder, which is
            // hidden by Never.
            item.LabelPoints.Add(new DataAnnotationInfo()
            {
                TextColor = this.CenterLabelTextColor,

                Background = this.CenterLabelBackground,

                BorderColor = this.CenterLabelBorderColor,
                ShapePointX = item.ShapeCenter.X,
                ShapePointY = item.ShapeCenter.Y,

                DataLabelX = item.CenterLabelX,
                DataLabelY = item.CenterLabelY,

                DataValueX = item.ShapeCenter.X,
                DataValueY = item.ShapeCenter.Y,

                XAxisDisplayMode = (this.IsTargetingHorizontalAxis)
                                            ? this.CenterLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,
                YAxisDisplayMode = (!this.IsTargetingHorizontalAxis)
                                            ? this.CenterLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,
            });
        }

        /// <summary>
        /// This method is invoked after a property is updated.
        /// </summary>
        /// <param name="sender">The object which is being updated.</param>
        /// <param name="propertyName">The name of the changed property.</param>
        /// <param name="oldValue">The value the property had before the change.</param>
        /// <param name="newValue">The updated value of the property</param>
        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
            // The base class handles its own properties first. The cases below only cover names
            // this layer defines.
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
            switch (propertyName)
            {
                // Path changes re-register only while a source exists. Without one,
                // OnItemsSourceChanged registers from the current path later. The old column is
                // deregistered before the new one is registered. Assigning the property raises
                // StartValueColumnPropertyName, a name the DirtyAnnotation case below handles.
                case StartValueMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.StartValueColumn);
                            this.StartValueColumn = this.RegisterDoubleColumn(this.StartValueMemberPath);
                        }
                        break;
                    }
                // Same steps for the end value path, using a double column.
                case EndValueMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.EndValueColumn);
                            this.EndValueColumn = this.RegisterDoubleColumn(this.EndValueMemberPath);
                        }
                        break;
                    }
                // Label paths register object columns, because labels are not numeric.
                case StartLabelMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.StartLabelColumn);
                            this.StartLabelColumn = this.RegisterObjectColumn(this.StartLabelMemberPath);
                        }
                        break;
                    }
                // Same steps for the end label path.
                case EndLabelMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.EndLabelColumn);
                            this.EndLabelColumn = this.RegisterObjectColumn(this.EndLabelMemberPath);
                        }
                        break;
                    }
                // Same steps for the center label path.
                case CenterLabelMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.CenterLabelColumn);
                            this.CenterLabelColumn = this.RegisterObjectColumn(this.CenterLabelMemberPath);
                        }
                        break;
                    }
                // These values are only read when the shape is generated, so marking the
                // annotation dirty is enough. Column changes arrive here through the column
                // setters, including the nulling and re-registration done elsewhere in this class.
                case StartLabelDisplayModePropertyName:
                case StartValueColumnPropertyName:
                case StartLabelColumnPropertyName:
                case EndValueColumnPropertyName:
                case EndLabelColumnPropertyName:
                case EndLabelDisplayModePropertyName:
                case CenterLabelColumnPropertyName:
                case CenterLabelDisplayModePropertyName:
                    {
                        this.DirtyAnnotation();
                        break;
                    }
            }
        }

        /// <summary>
        /// Invoked when the items source is changed.
        /// </summary>
        /// <param name="oldValue">The old items source.</param>
        /// <param name="newValue">The new items source.</param>
        protected override void OnItemsSourceChanged(object oldValue, object newValue)
        {
            // The base class handles the items source before this layer moves its own columns.
            base.OnItemsSourceChanged(oldValue, newValue);
            // All five columns are deregistered from the old source and then nulled. Each nulling
            // goes through its setter and raises a column-changed name, which dirties the
            // annotation.
            if (oldValue is Infragistics.IFastItemsSource)
            {
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.StartValueColumn);
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.StartLabelColumn);
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.EndValueColumn);
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.EndLabelColumn);
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.CenterLabelColumn);
                this.StartValueColumn = null;
                this.StartLabelColumn = null;
                this.EndValueColumn = null;
                this.EndLabelColumn = null;
                this.CenterLabelColumn = null;
            }
            // Columns are registered on the new source from the current member paths. A path that
            // was set while there was no source takes effect here.
            if (newValue is Infragistics.IFastItemsSource)
            {
                this.StartValueColumn = this.RegisterDoubleColumn(this.StartValueMemberPath);
                this.StartLabelColumn = this.RegisterObjectColumn(this.StartLabelMemberPath);
                this.EndValueColumn = this.RegisterDoubleColumn(this.EndValueMemberPath);
                this.EndLabelColumn = this.RegisterObjectColumn(this.EndLabelMemberPath);
                this.CenterLabelColumn = this.RegisterObjectColumn(this.CenterLabelMemberPath);
            }
        }

        #endregion // Overrides

        #region Properties

        #region Public Properties



        #region StartValueMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the start value for the strip.
        /// </summary>
        /// <seealso cref="StartValueMemberPathProperty">StartValueMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string StartValueMemberPath
        {
            get
            {
                return (string)GetValue(StartValueMemberPathProperty);
            }
            set
            {
                SetValue(StartValueMemberPathProperty, value);
            }
        }
        #endregion //StartValueMemberPath


        #region StartValueColumn

        /// <summary>
        /// Gets or sets the column holding the start values of the strip annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<double> StartValueColumn
        {
            get
            {
                return this._StartValueColumn;
            }
            set
            {
                // The reference check means assigning the same column again raises nothing, so it
                // does not cause a redundant regeneration.
                if (this._StartValueColumn != value)
                {
                    var oldValue = this._StartValueColumn;
                    this._StartValueColumn = value;

                    this.RaisePropertyChanged(StartValueColumnPropertyName, oldValue, this._StartValueColumn);
                }
            }
        }

        #endregion // StartValueColumn


        #region StartLabelMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the start label for the strip.
        /// </summary>
        /// <seealso cref="StartLabelMemberPathProperty">StartLabelMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string StartLabelMemberPath
        {
            get
            {
                return (string)GetValue(StartLabelMemberPathProperty);
            }
            set
            {
                SetValue(StartLabelMemberPathProperty, value);
            }
        }
        #endregion //StartLabelMemberPath


        #region StartLabelColumn

        /// <summary>
        /// Gets or sets the column holding the start labels of the strip annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<object> StartLabelColumn
        {
            get
            {
                return this._StartLabelColumn;
            }
            set
            {
                // Same guard as the other column setters: a change notification is raised only
                // when the reference differs.
                if (this._StartLabelColumn != value)
                {
                    var oldValue = this._StartLabelColumn;
                    this._StartLabelColumn = value;

                    this.RaisePropertyChanged(StartLabelColumnPropertyName, oldValue, this._StartLabelColumn);
                }
            }
        }

        #endregion // StartLabelColumn


        #region StartLabelDisplayMode

        /// <summary>
        /// Gets or sets the <see cref="DataAnnotationDisplayMode"/> used to display the strip annotation start label.
        /// </summary>
        [Infragistics.WidgetDefaultString("auto")]
        [Infragistics.SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode StartLabelDisplayMode
        {
            get
            {
                // The value is stored in the dependency property. The registration callback
                // forwards changes to PropertyUpdatedOverride as
                // StartLabelDisplayModePropertyName.
                return (DataAnnotationDisplayMode)GetValue(StartLabelDisplayModeProperty);
            }
            set
            {
                SetValue(StartLabelDisplayModeProperty, value);
            }
        }
        #endregion //StartLabelDisplayMode


        #region EndValueMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the end value for the strip.
        /// </summary>
        /// <seealso cref="EndValueMemberPathProperty">EndValueMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string EndValueMemberPath
        {
            get
            {
                return (string)GetValue(EndValueMemberPathProperty);
            }
            set
            {
                SetValue(EndValueMemberPathProperty, value);
            }
        }
        #endregion //EndValueMemberPath


        #region EndValueColumn

        /// <summary>
        /// Gets or sets the column holding the end values of the strip annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<double> EndValueColumn
        {
            get
            {
                return this._EndValueColumn;
            }
            set
            {
                // An end column that changes from null to a registered column raises a change
                // notification here and leads to regeneration.
                if (this._EndValueColumn != value)
                {
                    var oldValue = this._EndValueColumn;
                    this._EndValueColumn = value;

                    this.RaisePropertyChanged(EndValueColumnPropertyName, oldValue, this._EndValueColumn);
                }
            }
        }

        #endregion // EndValueColumn


        #region EndLabelMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the end label for the strip.
        /// </summary>
        /// <seealso cref="EndLabelMemberPathProperty">EndLabelMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string EndLabelMemberPath
        {
            get
            {
                return (string)GetValue(EndLabelMemberPathProperty);
            }
            set
            {
                SetValue(EndLabelMemberPathProperty, value);
            }
        }
        #endregion //EndLabelMemberPath


        #region EndLabelColumn

        /// <summary>
        /// Gets or sets the column holding the end labels of the strip annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<object> EndLabelColumn
        {
            get
            {
                return this._EndLabelColumn;
            }
            set
            {
                if (this._EndLabelColumn != value)
                {
                    var oldValue = this._EndLabelColumn;
                    this._EndLabelColumn = value;

                    this.RaisePropertyChanged(EndLabelColumnPropertyName, oldValue, this._EndLabelColumn);
                }
            }
        }

        #endregion // EndLabelColumn


        #region EndLabelDisplayMode

        /// <summary>
        /// Gets or sets the <see cref="DataAnnotationDisplayMode"/> used to display the strip annotation end label.
        /// </summary>
        [Infragistics.WidgetDefaultString("auto")]
        [Infragistics.SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode EndLabelDisplayMode
        {
            get
            {
                // Defaults to Auto through the registered metadata, unless it is set explicitly.
                return (DataAnnotationDisplayMode)GetValue(EndLabelDisplayModeProperty);
            }
            set
            {
                SetValue(EndLabelDisplayModeProperty, value);
            }
        }
        #endregion //EndLabelDisplayMode


        #region CenterLabelMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the center label for the strip.
        /// </summary>
        /// <seealso cref="CenterLabelMemberPathProperty">CenterLabelMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string CenterLabelMemberPath
        {
            get
            {
                return (string)GetValue(CenterLabelMemberPathProperty);
            }
            set
            {
                SetValue(CenterLabelMemberPathProperty, value);
            }
        }
        #endregion //CenterLabelMemberPath


        #region CenterLabelColumn

        /// <summary>
        /// Gets or sets the column holding the center labels of the strip annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<object> CenterLabelColumn
        {
            get
            {
                return this._CenterLabelColumn;
            }
            set
            {
                // A center label column assigned as null, as happens when the source is removed,
                // still raises a notification if the old column was not null.
                if (this._CenterLabelColumn != value)
                {
                    var oldValue = this._CenterLabelColumn;
                    this._CenterLabelColumn = value;

                    this.RaisePropertyChanged(CenterLabelColumnPropertyName, oldValue, this._CenterLabelColumn);
                }
            }
        }

        #endregion // CenterLabelColumn


        #region CenterLabelDisplayMode

        /// <summary>
        /// Gets or sets the <see cref="DataAnnotationDisplayMode"/> used to display the strip annotation center label.
        /// </summary>
        [Infragistics.WidgetDefaultString("dataLabel")]
        [Infragistics.SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode CenterLabelDisplayMode
        {
            get
            {
                // Defaults to DataLabel through the registered metadata. This value is passed only
                // to the display mode of the targeted axis.
                return (DataAnnotationDisplayMode)GetValue(CenterLabelDisplayModeProperty);
            }
            set
            {
                SetValue(CenterLabelDisplayModeProperty, value);
            }
        }
        #endregion //CenterLabelDisplayMode

        #endregion // Public Properties
        #endregion // Properties
    }
}
