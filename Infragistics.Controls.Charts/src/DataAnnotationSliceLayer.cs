using System.Collections.Generic;
using System.Windows;

namespace Infragistics.Controls.Charts // DataAnnotationSliceLayer
{
    /// <summary>
    /// A Slice layer, which targets a specific value on an axis, highlighting a span perpendicular to that axis.
    /// </summary>
    public class DataAnnotationSliceLayer : DataAnnotationShapeLayer
    {
        #region Members

        #region AnnotationValueMemberPath


        internal const string AnnotationValueMemberPathPropertyName = "AnnotationValueMemberPath";

        /// <summary>
        /// Identifies the <see cref="AnnotationValueMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationValueMemberPathProperty = DependencyProperty.Register(AnnotationValueMemberPathPropertyName, typeof(string), typeof(DataAnnotationSliceLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationSliceLayer)sender).RaisePropertyChanged(AnnotationValueMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // AnnotationValueMemberPath


        #region AnnotationValueColumn


        private Infragistics.IFastItemColumn<double> _AnnotationValueColumn;

        internal const string AnnotationValueColumnPropertyName = "AnnotationValueColumn";

        #endregion // AnnotationValueColumn


        #region AnnotationLabelMemberPath


        internal const string AnnotationLabelMemberPathPropertyName = "AnnotationLabelMemberPath";

        /// <summary>
        /// Identifies the <see cref="AnnotationLabelMemberPath"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AnnotationLabelMemberPathProperty = DependencyProperty.Register(AnnotationLabelMemberPathPropertyName, typeof(string), typeof(DataAnnotationSliceLayer), new PropertyMetadata(null, (sender, e) =>
        {
            ((DataAnnotationSliceLayer)sender).RaisePropertyChanged(AnnotationLabelMemberPathPropertyName, e.OldValue, e.NewValue);
        }));

        #endregion // AnnotationLabelMemberPath


        #region AnnotationLabelColumn


        private Infragistics.IFastItemColumn<object> _AnnotationLabelColumn;

        internal const string AnnotationLabelColumnPropertyName = "AnnotationLabelColumn";

        #endregion // AnnotationLabelColumn

        #endregion // Members



        #region Constructor
        /// <summary>
        /// Instantiates a new instance of the type.
        /// </summary>
        public DataAnnotationSliceLayer()
        {
            this.DefaultStyleKey = typeof(DataAnnotationSliceLayer);
        }
        #endregion // Constructor



        #region Overrides

        /// <summary>
        /// Creates a new instance of the same DataAnnotationSliceLayer type used as copy-constructor of objects like Brushes.
        /// </summary>
        protected override Series CreateCloneInstance()
        {
            return new DataAnnotationSliceLayer();
        }

        /// <summary>
        /// A slice is a single line at one value, so it has no interior to fill.
        /// </summary>
        internal override bool ShapeAnnotationIsFilled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one slice as a two-point line at the item's value, spanning the whole
        /// perpendicular extent, plus one label point at its centre.
        /// </summary>
        protected override void GenerateAnnotationShape(int index)
        {
            // Items that fail the base validity check keep whatever shape and label lists they
            // already had.
            if (!IsValidAnnotationAt(index))
            {
                return;
            }

            DataAnnotationItem item = this._dataAnnotations[index];

            // Fresh lists are assigned on every call so points from an earlier generation never
            // accumulate.
            item.ShapePoints = new System.Collections.Generic.List<DataAnnotationInfo>();
            item.LabelPoints = new System.Collections.Generic.List<DataAnnotationInfo>();


            // The same label column feeds both the X and the Y label; which one shows is chosen by
            // the display modes below.
            item.CenterLabelX = this.GetLabelAt(index, this.AnnotationLabelColumn);
            item.CenterLabelY = this.GetLabelAt(index, this.AnnotationLabelColumn);

            // This may be NaN when the value is missing; the slice is still built and the NaN
            // flows into its points.
            double value = this.GetValueAt(index, this.AnnotationValueColumn);

            // On a horizontal axis the value is an X position and the line runs from negative to
            // positive infinity in Y; the infinities stand for the full plot extent rather than a
            // data value.
            if (this.IsTargetingHorizontalAxis)
            {
                item.ShapeStartX = value;
                item.ShapeStartY = double.NegativeInfinity;
                item.ShapeEndX = value;
                item.ShapeEndY = double.PositiveInfinity;
                item.ShapeCenterX = value;
                // The centre on the unbounded direction is set to zero, because the midpoint of
                // the two infinities would be NaN.
                item.ShapeCenterY = 0;
            }
            else
            {
                item.ShapeStartX = double.NegativeInfinity;
                item.ShapeStartY = value;
                item.ShapeEndX = double.PositiveInfinity;
                item.ShapeEndY = value;
                item.ShapeCenterX = 0;
                item.ShapeCenterY = value;
            }


            // Only the axis being targeted gets the label display mode; the other axis is forced
            // to Never, so at most one axis shows a label.
            item.LabelPoints.Add(new DataAnnotationInfo()
            {
                XAxisDisplayMode = (this.IsTargetingHorizontalAxis)
                                            ? AnnotationLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,
                YAxisDisplayMode = (!this.IsTargetingHorizontalAxis)
                                            ? AnnotationLabelDisplayMode
                                            : DataAnnotationDisplayMode.Never,

                DataValueX = value,
                DataValueY = value,
                DataLabelX = item.CenterLabelX,
                DataLabelY = item.CenterLabelY,

                ShapePointX = item.ShapeCenter.X,
                ShapePointY = item.ShapeCenter.Y
            });

            // Start then end: the two points make the line, which matches ShapeAnnotationIsFilled
            // being false.
            item.ShapePoints.Add(new DataAnnotationInfo() { ShapePointX = item.ShapeStart.X, ShapePointY = item.ShapeStart.Y });
            item.ShapePoints.Add(new DataAnnotationInfo() { ShapePointX = item.ShapeEnd.X, ShapePointY = item.ShapeEnd.Y });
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
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
            // The base handler runs first so the base class has reacted to the change before
            // columns are swapped or the annotation is dirtied.
            switch (propertyName)
            {
                // A column swap changes the data the shapes are built from, so the annotation must
                // be regenerated.
                case AnnotationValueColumnPropertyName:
                case AnnotationLabelColumnPropertyName:
                    {
                        this.DirtyAnnotation();
                        break;
                    }
                case AnnotationValueMemberPathPropertyName:
                    {
                        // Without an items source there is nothing to register against;
                        // OnItemsSourceChanged registers the column once a source arrives.
                        if (this.FastItemsSource != null)
                        {
                            // The old column is released before the new one is registered so the
                            // source does not keep a stale column for the previous path.
                            this.FastItemsSource.DeregisterColumn(this.AnnotationValueColumn);
                            // Assigning through the property raises AnnotationValueColumn, which
                            // in turn dirties the annotation.
                            this.AnnotationValueColumn = this.RegisterDoubleColumn(this.AnnotationValueMemberPath);
                        }
                        break;
                    }
                case AnnotationLabelMemberPathPropertyName:
                    {
                        if (this.FastItemsSource != null)
                        {
                            this.FastItemsSource.DeregisterColumn(this.AnnotationLabelColumn);
                            this.AnnotationLabelColumn = this.RegisterObjectColumn(this.AnnotationLabelMemberPath);
                        }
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
            // The base runs first, then the columns move from the old source to the new one.
            base.OnItemsSourceChanged(oldValue, newValue);
            // Columns are released from the source that created them, and cleared so a later path
            // change does not release them a second time.
            if (oldValue is Infragistics.IFastItemsSource)
            {
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.AnnotationLabelColumn);
                ((Infragistics.IFastItemsSource)oldValue).DeregisterColumn(this.AnnotationValueColumn);
                this.AnnotationLabelColumn = null;
                this.AnnotationValueColumn = null;
            }
            // Registration uses the current member paths, so paths set before any source existed
            // take effect here.
            if (newValue is Infragistics.IFastItemsSource)
            {
                this.AnnotationValueColumn = this.RegisterDoubleColumn(this.AnnotationValueMemberPath);
                this.AnnotationLabelColumn = this.RegisterObjectColumn(this.AnnotationLabelMemberPath);
            }
        }

        #endregion // Overrides


        #region Properties

        #region Public Properties



        #region AnnotationValueMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the value for the slice.
        /// </summary>
        /// <seealso cref="AnnotationValueMemberPathProperty">AnnotationValueMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string AnnotationValueMemberPath
        {
            get
            {
                return (string)GetValue(AnnotationValueMemberPathProperty);
            }
            set
            {
                SetValue(AnnotationValueMemberPathProperty, value);
            }
        }
        #endregion //AnnotationValueMemberPath


        #region AnnotationValueColumn

        /// <summary>
        /// Gets or sets the column holding the values for the slice annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<double> AnnotationValueColumn
        {
            get
            {
                return this._AnnotationValueColumn;
            }
            set
            {
                // The reference check avoids raising a change, and a needless regeneration, when
                // the same column is assigned again.
                if (this._AnnotationValueColumn != value)
                {
                    var oldValue = this._AnnotationValueColumn;
                    this._AnnotationValueColumn = value;

                    this.RaisePropertyChanged(AnnotationValueColumnPropertyName, oldValue, this._AnnotationValueColumn);
                }
            }
        }

        #endregion // AnnotationValueColumn


        #region AnnotationLabelMemberPath

        /// <summary>
        /// Gets or sets a value representing either a property path or index on each item of the items source to use as the label for the slice.
        /// </summary>
        /// <seealso cref="AnnotationLabelMemberPathProperty">AnnotationLabelMemberPath Dependency Property</seealso>
        [Infragistics.XamTwoWayProperty(true), Infragistics.WidgetDefaultString("null")]
        public string AnnotationLabelMemberPath
        {
            get
            {
                return (string)GetValue(AnnotationLabelMemberPathProperty);
            }
            set
            {
                SetValue(AnnotationLabelMemberPathProperty, value);
            }
        }
        #endregion //AnnotationLabelMemberPath


        #region AnnotationLabelColumn

        /// <summary>
        /// Gets or sets the column holding the labels for the slice annotation.
        /// </summary>
        protected internal Infragistics.IFastItemColumn<object> AnnotationLabelColumn
        {
            get
            {
                return this._AnnotationLabelColumn;
            }
            set
            {
                if (this._AnnotationLabelColumn != value)
                {
                    var oldValue = this._AnnotationLabelColumn;
                    this._AnnotationLabelColumn = value;

                    this.RaisePropertyChanged(AnnotationLabelColumnPropertyName, oldValue, this._AnnotationLabelColumn);
                }
            }
        }

        #endregion // AnnotationLabelColumn

        #endregion // Public Properties
        #endregion // Properties
    }
}
