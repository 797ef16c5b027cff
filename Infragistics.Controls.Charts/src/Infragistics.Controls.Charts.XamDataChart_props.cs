namespace Infragistics.Controls.Charts {
    using System.Windows;
    using System.Windows.Controls;
    using System.Runtime.CompilerServices;
    using Infragistics;

    /// <summary>
    /// Base class for an <see cref="ExtendedAnnotationLayer"/> that interacts with a point-based data source usually to display a line with additional details.
    /// </summary>
    public abstract class DataAnnotationPointLayer : Infragistics.Controls.Charts.DataAnnotationRangeLayer {
    #region Members

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartValueXMemberPath property.
        /// </summary>
        public static readonly DependencyProperty StartValueXMemberPathProperty =
            DependencyProperty.Register("StartValueXMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartValueXMemberPath", e.OldValue, e.NewValue); 
            }));

        /// <summary>
        /// The name constants must match the registered dependency property names exactly. The
        /// change callbacks raise these strings, and PropertyUpdatedOverride switches on them.
        /// </summary>
        internal const string StartValueXMemberPathPropertyName = "StartValueXMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartValueYMemberPath property.
        /// </summary>
        public static readonly DependencyProperty StartValueYMemberPathProperty =
            DependencyProperty.Register("StartValueYMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartValueYMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string StartValueYMemberPathPropertyName = "StartValueYMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartLabelXMemberPath property.
        /// </summary>
        public static readonly DependencyProperty StartLabelXMemberPathProperty =
            DependencyProperty.Register("StartLabelXMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartLabelXMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string StartLabelXMemberPathPropertyName = "StartLabelXMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartLabelYMemberPath property.
        /// </summary>
        public static readonly DependencyProperty StartLabelYMemberPathProperty =
            DependencyProperty.Register("StartLabelYMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartLabelYMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string StartLabelYMemberPathPropertyName = "StartLabelYMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartLabelXDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty StartLabelXDisplayModeProperty =
            DependencyProperty.Register("StartLabelXDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Auto, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartLabelXDisplayMode", e.OldValue, e.NewValue); 
            }));

        /// <summary>
        /// X labels default to Auto and Y labels to Hidden. This holds for the start, end and
        /// center labels alike, and matches the WidgetDefaultString values on the properties.
        /// </summary>
        internal const string StartLabelXDisplayModePropertyName = "StartLabelXDisplayMode";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.StartLabelYDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty StartLabelYDisplayModeProperty =
            DependencyProperty.Register("StartLabelYDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Hidden, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("StartLabelYDisplayMode", e.OldValue, e.NewValue); 
            }));

        internal const string StartLabelYDisplayModePropertyName = "StartLabelYDisplayMode";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndValueXMemberPath property.
        /// </summary>
        public static readonly DependencyProperty EndValueXMemberPathProperty =
            DependencyProperty.Register("EndValueXMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndValueXMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string EndValueXMemberPathPropertyName = "EndValueXMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndValueYMemberPath property.
        /// </summary>
        public static readonly DependencyProperty EndValueYMemberPathProperty =
            DependencyProperty.Register("EndValueYMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndValueYMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string EndValueYMemberPathPropertyName = "EndValueYMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndLabelXMemberPath property.
        /// </summary>
        public static readonly DependencyProperty EndLabelXMemberPathProperty =
            DependencyProperty.Register("EndLabelXMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndLabelXMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string EndLabelXMemberPathPropertyName = "EndLabelXMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndLabelYMemberPath property.
        /// </summary>
        public static readonly DependencyProperty EndLabelYMemberPathProperty =
            DependencyProperty.Register("EndLabelYMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndLabelYMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string EndLabelYMemberPathPropertyName = "EndLabelYMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndLabelXDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty EndLabelXDisplayModeProperty =
            DependencyProperty.Register("EndLabelXDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Auto, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndLabelXDisplayMode", e.OldValue, e.NewValue); 
            }));

        internal const string EndLabelXDisplayModePropertyName = "EndLabelXDisplayMode";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.EndLabelYDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty EndLabelYDisplayModeProperty =
            DependencyProperty.Register("EndLabelYDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Hidden, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("EndLabelYDisplayMode", e.OldValue, e.NewValue); 
            }));

        internal const string EndLabelYDisplayModePropertyName = "EndLabelYDisplayMode";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.CenterLabelXMemberPath property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelXMemberPathProperty =
            DependencyProperty.Register("CenterLabelXMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("CenterLabelXMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string CenterLabelXMemberPathPropertyName = "CenterLabelXMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.CenterLabelYMemberPath property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelYMemberPathProperty =
            DependencyProperty.Register("CenterLabelYMemberPath",
            typeof(string),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata((string)null, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("CenterLabelYMemberPath", e.OldValue, e.NewValue); 
            }));

        internal const string CenterLabelYMemberPathPropertyName = "CenterLabelYMemberPath";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.CenterLabelXDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelXDisplayModeProperty =
            DependencyProperty.Register("CenterLabelXDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Auto, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("CenterLabelXDisplayMode", e.OldValue, e.NewValue); 
            }));

        internal const string CenterLabelXDisplayModePropertyName = "CenterLabelXDisplayMode";

        /// <summary>
        /// Identifies the XamDataChart_props.DataAnnotationPointLayer_props.CenterLabelYDisplayMode property.
        /// </summary>
        public static readonly DependencyProperty CenterLabelYDisplayModeProperty =
            DependencyProperty.Register("CenterLabelYDisplayMode",
            typeof(DataAnnotationDisplayMode),
            typeof(DataAnnotationPointLayer), 
            new PropertyMetadata(DataAnnotationDisplayMode.Hidden, (sender, e) => 
            { 
                ((DataAnnotationPointLayer)sender).RaisePropertyChanged("CenterLabelYDisplayMode", e.OldValue, e.NewValue); 
            }));

        internal const string CenterLabelYDisplayModePropertyName = "CenterLabelYDisplayMode";
        /// <summary>
        /// One cached column per member path. Each is held here so it can be deregistered from the
        /// same source it came from when the path or the source changes.
        /// </summary>
        private Infragistics.IFastItemColumn<double> _StartValueXColumn;
        internal const string StartValueXColumnPropertyName = "StartValueXColumn";
        private Infragistics.IFastItemColumn<double> _StartValueYColumn;
        internal const string StartValueYColumnPropertyName = "StartValueYColumn";
        private Infragistics.IFastItemColumn<object> _StartLabelXColumn;
        internal const string StartLabelXColumnPropertyName = "StartLabelXColumn";
        private Infragistics.IFastItemColumn<object> _StartLabelYColumn;
        internal const string StartLabelYColumnPropertyName = "StartLabelYColumn";
        private Infragistics.IFastItemColumn<double> _EndValueXColumn;
        internal const string EndValueXColumnPropertyName = "EndValueXColumn";
        private Infragistics.IFastItemColumn<double> _EndValueYColumn;
        internal const string EndValueYColumnPropertyName = "EndValueYColumn";
        private Infragistics.IFastItemColumn<object> _EndLabelXColumn;
        internal const string EndLabelXColumnPropertyName = "EndLabelXColumn";
        private Infragistics.IFastItemColumn<object> _EndLabelYColumn;
        internal const string EndLabelYColumnPropertyName = "EndLabelYColumn";
        private Infragistics.IFastItemColumn<object> _CenterLabelXColumn;
        internal const string CenterLabelXColumnPropertyName = "CenterLabelXColumn";
        private Infragistics.IFastItemColumn<object> _CenterLabelYColumn;
        internal const string CenterLabelYColumnPropertyName = "CenterLabelYColumn";

    #endregion Members

    #region Events
    #endregion Events

    #region Properties

    #region StartValueXMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the value the layer should interact with along its native X axis.  The layer will use only the starting position of this line.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The StartValueXMemberPath property allows you to specify the data member dynamically for one particular property on the highlight layer only.
        /// In effect, this property makes the layers independent of the series bound to the ItemsSource. You can have one layer binding to one end of
        /// the chart and another layer to the opposite end, if desired.
        ///</para>
        /// <para>
        /// At minimum, you must always specify a data member for the layer's X and Y member paths.
        /// </para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string StartValueXMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.StartValueXMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartValueXMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<double> StartValueXColumn {
            get {
                return this._StartValueXColumn;
            }
            set {
                // This is a reference comparison. Only a different column instance raises a
                // change, and with it a redraw through PropertyUpdatedOverride.
                if (this._StartValueXColumn != value)
                {
                    Infragistics.IFastItemColumn<double> oldValue = this._StartValueXColumn;
                    this._StartValueXColumn = value;
                    // The stored field is updated before the event is raised, so handlers that
                    // read StartValueXColumn see the new column.
                    RaisePropertyChanged(DataAnnotationPointLayer.StartValueXColumnPropertyName, oldValue, this._StartValueXColumn);
                }
            }
        }
    #endregion StartValueXMemberPath

    #region StartValueYMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the value the layer should interact with along its native Y axis.  The layer will use only the starting position of this line.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The StartValueYMemberPath property allows you to specify the data member dynamically for one particular property on the highlight layer only.
        /// In effect, this property makes the layers independent of the series bound to the ItemsSource. You can have one layer binding to one end of
        /// the chart and another layer to the opposite end, if desired.
        ///</para>
        /// <para>
        /// At minimum, you must always specify a data member for the layer's X and Y member paths.
        /// </para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string StartValueYMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.StartValueYMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartValueYMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<double> StartValueYColumn {
            get {
                return this._StartValueYColumn;
            }
            set {
                if (this._StartValueYColumn != value)
                {
                    Infragistics.IFastItemColumn<double> oldValue = this._StartValueYColumn;
                    this._StartValueYColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.StartValueYColumnPropertyName, oldValue, this._StartValueYColumn);
                }
            }
        }
    #endregion StartValueYMemberPath

    #region StartLabelXMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native X axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.StartLabelXMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string StartLabelXMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.StartLabelXMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartLabelXMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> StartLabelXColumn {
            get {
                return this._StartLabelXColumn;
            }
            set {
                if (this._StartLabelXColumn != value)
                {
                    Infragistics.IFastItemColumn<object> oldValue = this._StartLabelXColumn;
                    this._StartLabelXColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.StartLabelXColumnPropertyName, oldValue, this._StartLabelXColumn);
                }
            }
        }
    #endregion StartLabelXMemberPath

    #region StartLabelYMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native Y axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.StartLabelYMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string StartLabelYMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.StartLabelYMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartLabelYMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> StartLabelYColumn {
            get {
                return this._StartLabelYColumn;
            }
            set {
                if (this._StartLabelYColumn != value)
                {
                    Infragistics.IFastItemColumn<object> oldValue = this._StartLabelYColumn;
                    this._StartLabelYColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.StartLabelYColumnPropertyName, oldValue, this._StartLabelYColumn);
                }
            }
        }
    #endregion StartLabelYMemberPath

    #region StartLabelXDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.StartLabelXDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("auto")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode StartLabelXDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.StartLabelXDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartLabelXDisplayModeProperty, value);
            }
        }
    #endregion StartLabelXDisplayMode

    #region StartLabelYDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.StartLabelYDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("hidden")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode StartLabelYDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.StartLabelYDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.StartLabelYDisplayModeProperty, value);
            }
        }
    #endregion StartLabelYDisplayMode

    #region EndValueXMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the value the layer should interact with along its native X axis.  The layer will use only the ending position of this line.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The EndValueXMemberPath property allows you to specify the data member dynamically for one particular property on the highlight layer only.
        /// In effect, this property makes the layers independent of the series bound to the ItemsSource. You can have one layer binding to one end of
        /// the chart and another layer to the opposite end, if desired.
        ///</para>
        /// <para>
        /// At minimum, you must always specify a data member for the layer's X and Y member paths.
        /// </para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string EndValueXMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.EndValueXMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndValueXMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<double> EndValueXColumn {
            get {
                return this._EndValueXColumn;
            }
            set {
                if (this._EndValueXColumn != value)
                {
                    // Same pattern as the start columns: the field is replaced first, then the
                    // change is raised with the old and new column.
                    Infragistics.IFastItemColumn<double> oldValue = this._EndValueXColumn;
                    this._EndValueXColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.EndValueXColumnPropertyName, oldValue, this._EndValueXColumn);
                }
            }
        }
    #endregion EndValueXMemberPath

    #region EndValueYMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the value the layer should interact with along its native Y axis.  The layer will use only the ending position of this line.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The EndValueYMemberPath property allows you to specify the data member dynamically for one particular property on the highlight layer only.
        /// In effect, this property makes the layers independent of the series bound to the ItemsSource. You can have one layer binding to one end of
        /// the chart and another layer to the opposite end, if desired.
        ///</para>
        /// <para>
        /// At minimum, you must always specify a data member for the layer's X and Y member paths.
        /// </para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string EndValueYMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.EndValueYMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndValueYMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<double> EndValueYColumn {
            get {
                return this._EndValueYColumn;
            }
            set {
                if (this._EndValueYColumn != value)
                {
                    Infragistics.IFastItemColumn<double> oldValue = this._EndValueYColumn;
                    this._EndValueYColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.EndValueYColumnPropertyName, oldValue, this._EndValueYColumn);
                }
            }
        }
    #endregion EndValueYMemberPath

    #region EndLabelXMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native X axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.EndLabelXMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string EndLabelXMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.EndLabelXMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndLabelXMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> EndLabelXColumn {
            get {
                return this._EndLabelXColumn;
            }
            set {
                if (this._EndLabelXColumn != value)
                {
                    Infragistics.IFastItemColumn<object> oldValue = this._EndLabelXColumn;
                    this._EndLabelXColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.EndLabelXColumnPropertyName, oldValue, this._EndLabelXColumn);
                }
            }
        }
    #endregion EndLabelXMemberPath

    #region EndLabelYMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native Y axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.EndLabelYMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string EndLabelYMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.EndLabelYMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndLabelYMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> EndLabelYColumn {
            get {
                return this._EndLabelYColumn;
            }
            set {
                if (this._EndLabelYColumn != value)
                {
                    Infragistics.IFastItemColumn<object> oldValue = this._EndLabelYColumn;
                    this._EndLabelYColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.EndLabelYColumnPropertyName, oldValue, this._EndLabelYColumn);
                }
            }
        }
    #endregion EndLabelYMemberPath

    #region EndLabelXDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.EndLabelXDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("auto")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode EndLabelXDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.EndLabelXDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndLabelXDisplayModeProperty, value);
            }
        }
    #endregion EndLabelXDisplayMode

    #region EndLabelYDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.EndLabelYDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("hidden")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode EndLabelYDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.EndLabelYDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.EndLabelYDisplayModeProperty, value);
            }
        }
    #endregion EndLabelYDisplayMode

    #region CenterLabelXMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native X axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.CenterLabelXMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string CenterLabelXMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.CenterLabelXMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.CenterLabelXMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> CenterLabelXColumn {
            get {
                return this._CenterLabelXColumn;
            }
            set {
                if (this._CenterLabelXColumn != value)
                {
                    // The center point has label columns only and no value columns. Its position
                    // comes from elsewhere than these paths.
                    Infragistics.IFastItemColumn<object> oldValue = this._CenterLabelXColumn;
                    this._CenterLabelXColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.CenterLabelXColumnPropertyName, oldValue, this._CenterLabelXColumn);
                }
            }
        }
    #endregion CenterLabelXMemberPath

    #region CenterLabelYMemberPath
        /// <summary>
        /// Gets or sets the name of the property on items in your data source used as the annotation label along its native Y axis.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.CenterLabelYMemberPath property is evaluated via simple reflection against your item yielding an object to be used as the annotation label.
        ///</para>
        /// </remarks>
        [XamTwoWayProperty(true), WidgetDefaultString("null")]
        public string CenterLabelYMemberPath {
            get {
                return (string)GetValue(DataAnnotationPointLayer.CenterLabelYMemberPathProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.CenterLabelYMemberPathProperty, value);
            }
        }

        /// <summary/>
        protected internal Infragistics.IFastItemColumn<object> CenterLabelYColumn {
            get {
                return this._CenterLabelYColumn;
            }
            set {
                if (this._CenterLabelYColumn != value)
                {
                    Infragistics.IFastItemColumn<object> oldValue = this._CenterLabelYColumn;
                    this._CenterLabelYColumn = value;
                    RaisePropertyChanged(DataAnnotationPointLayer.CenterLabelYColumnPropertyName, oldValue, this._CenterLabelYColumn);
                }
            }
        }
    #endregion CenterLabelYMemberPath

    #region CenterLabelXDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.CenterLabelXDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("auto")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode CenterLabelXDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.CenterLabelXDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.CenterLabelXDisplayModeProperty, value);
            }
        }
    #endregion CenterLabelXDisplayMode

    #region CenterLabelYDisplayMode
        /// <summary>
        /// Gets or sets an enumerated options to decide how to display annotations.
        /// </summary>
        /// <remarks>
        /// <para style="text-decoration:none; "><span style="text-decoration: underline;">Additional Information</span></para><para>
        /// The DataAnnotationPointLayer_props.CenterLabelYDisplayMode property defines the defined display mode for the annotations, such as hidden.
        ///</para>
        /// </remarks>
        /// <seealso cref="Infragistics.Controls.Charts.DataAnnotationDisplayMode"/>
        [WidgetDefaultString("hidden")]
        [SuppressWidgetMemberCopy]
        public DataAnnotationDisplayMode CenterLabelYDisplayMode {
            get {
                return (DataAnnotationDisplayMode)GetValue(DataAnnotationPointLayer.CenterLabelYDisplayModeProperty);
            }
            set {
                SetValue(DataAnnotationPointLayer.CenterLabelYDisplayModeProperty, value);
            }
        }
    #endregion CenterLabelYDisplayMode

    #endregion Properties

    #region Methods
        /// <summary>
        /// Called when a property of the layer is updated; re-registers data columns and refreshes the annotation as needed.
        /// </summary>
		/// <param name="sender">The object that triggered the update.</param>
		/// <param name="propertyName">The name of the updated property.</param>
		/// <param name="oldValue">The old value of the property.</param>
		/// <param name="newValue">The new value of the property.</param>
        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue) 
        { 
            // The base class handles the change first, so anything it does on these names runs
            // before the columns below are swapped.
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);
            switch (propertyName)
            {
				// Each member-path case releases the current column before it assigns a new one.
				// Reversing the order would deregister the column that was just registered and
				// leave the old one attached to the data source.
				case StartValueXMemberPathPropertyName:
                    DeregisterColumn(this.StartValueXColumn);
                    // Assigning through the property setter, not the field, raises a column
                    // change. That change comes back into this switch under the column name and
                    // marks the annotation dirty, so no separate redraw call is needed here.
                    this.StartValueXColumn = RegisterDoubleColumn((string)newValue);
					break;
				case StartValueYMemberPathPropertyName:
                    DeregisterColumn(this.StartValueYColumn);
                    this.StartValueYColumn = RegisterDoubleColumn((string)newValue);
					break;
				// Label paths use object columns, not double columns, because a label value is
				// shown as-is and never placed on an axis.
				case StartLabelXMemberPathPropertyName:
                    DeregisterColumn(this.StartLabelXColumn);
                    this.StartLabelXColumn = RegisterObjectColumn((string)newValue);
					break;
				case StartLabelYMemberPathPropertyName:
                    DeregisterColumn(this.StartLabelYColumn);
                    this.StartLabelYColumn = RegisterObjectColumn((string)newValue);
					break;
				case EndValueXMemberPathPropertyName:
                    DeregisterColumn(this.EndValueXColumn);
                    this.EndValueXColumn = RegisterDoubleColumn((string)newValue);
					break;
				case EndValueYMemberPathPropertyName:
                    DeregisterColumn(this.EndValueYColumn);
                    this.EndValueYColumn = RegisterDoubleColumn((string)newValue);
					break;
				case EndLabelXMemberPathPropertyName:
                    DeregisterColumn(this.EndLabelXColumn);
                    this.EndLabelXColumn = RegisterObjectColumn((string)newValue);
					break;
				case EndLabelYMemberPathPropertyName:
                    DeregisterColumn(this.EndLabelYColumn);
                    this.EndLabelYColumn = RegisterObjectColumn((string)newValue);
					break;
				case CenterLabelXMemberPathPropertyName:
                    DeregisterColumn(this.CenterLabelXColumn);
                    this.CenterLabelXColumn = RegisterObjectColumn((string)newValue);
					break;
				case CenterLabelYMemberPathPropertyName:
                    DeregisterColumn(this.CenterLabelYColumn);
                    this.CenterLabelYColumn = RegisterObjectColumn((string)newValue);
					break;
                // Reached only through the column setters, and only when the column reference
                // actually changes. Setting the same column again raises nothing, so it does not
                // redraw.
                case StartValueXColumnPropertyName:
                case StartValueYColumnPropertyName:
                case EndValueXColumnPropertyName:
                case EndValueYColumnPropertyName:
                    this.DirtyAnnotation();
					break;
                // Label column changes mark the annotation dirty just like value column changes.
                // They are listed apart from the value columns but behave the same way.
                case StartLabelXColumnPropertyName:
                case StartLabelYColumnPropertyName:
                case EndLabelXColumnPropertyName:
                case EndLabelYColumnPropertyName:
                case CenterLabelXColumnPropertyName:
                case CenterLabelYColumnPropertyName:
                    this.DirtyAnnotation();
					break;
				// A display mode changes only how labels are shown, not which data is read. So no
				// column is touched; the annotation is just marked dirty.
				case StartLabelXDisplayModePropertyName:
				case StartLabelYDisplayModePropertyName:
				case CenterLabelXDisplayModePropertyName:
				case CenterLabelYDisplayModePropertyName:
				case EndLabelXDisplayModePropertyName:
				case EndLabelYDisplayModePropertyName:
                    this.DirtyAnnotation();
					break;
            }
        }

        /// <summary>
		/// Called when the items source changes; re-registers the data columns against the new source.
		/// </summary>
		/// <param name="oldValue">The previous items source.</param>
		/// <param name="newValue">The new items source.</param>
        protected override void OnItemsSourceChanged(object oldValue, object newValue) 
        { 
            // The base class runs first on a source change, before the columns are moved from the
            // old source to the new one.
            base.OnItemsSourceChanged(oldValue, newValue);
            // Only an old source that implements IFastItemsSource had columns registered on it.
            // Any other old value is left alone, and the current columns are kept as they are.
            if (oldValue is IFastItemsSource)
            {
                ((IFastItemsSource)oldValue).DeregisterColumn(this.StartValueXColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.StartValueYColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.EndValueXColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.EndValueYColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.StartLabelXColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.StartLabelYColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.EndLabelXColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.EndLabelYColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.CenterLabelXColumn);
                ((IFastItemsSource)oldValue).DeregisterColumn(this.CenterLabelYColumn);

                // Clearing each column after deregistering keeps the layer from reading a column
                // that belongs to the old source. Each column that was not already null raises a
                // change, and each such change marks the annotation dirty.
                this.StartValueXColumn = null;
                this.StartValueYColumn = null;
                this.EndValueXColumn = null;
                this.EndValueYColumn = null;
                this.StartLabelXColumn = null;
                this.StartLabelYColumn = null;
                this.EndLabelXColumn = null;
                this.EndLabelYColumn = null;
                this.CenterLabelXColumn = null;
                this.CenterLabelYColumn = null;
            }

            // The columns are registered from the current member path values, so paths set before
            // a source was attached take effect here. A source that does not implement
            // IFastItemsSource gets no columns. In that case every column stays null if the old
            // source was cleared above.
            if (newValue is IFastItemsSource)
            {
                // The value paths map to double columns and feed the line's start and end
                // positions. The label paths below map to object columns.
                this.StartValueXColumn = RegisterDoubleColumn(StartValueXMemberPath);
                this.StartValueYColumn = RegisterDoubleColumn(StartValueYMemberPath);
                this.EndValueXColumn = RegisterDoubleColumn(EndValueXMemberPath);
                this.EndValueYColumn = RegisterDoubleColumn(EndValueYMemberPath);
                this.StartLabelXColumn = RegisterObjectColumn(StartLabelXMemberPath);
                this.StartLabelYColumn = RegisterObjectColumn(StartLabelYMemberPath);
                this.EndLabelXColumn = RegisterObjectColumn(EndLabelXMemberPath);
                this.EndLabelYColumn = RegisterObjectColumn(EndLabelYMemberPath);
                this.CenterLabelXColumn = RegisterObjectColumn(CenterLabelXMemberPath);
                this.CenterLabelYColumn = RegisterObjectColumn(CenterLabelYMemberPath);
            }
        }
    #endregion Methods
    }
}
