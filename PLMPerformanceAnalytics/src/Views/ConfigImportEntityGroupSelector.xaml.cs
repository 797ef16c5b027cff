/*
 * Backs a user control that exposes a title, an item collection and an all-selected flag as
 * dependency properties, so its XAML and callers can bind to them. The control has no logic beyond
 * loading its markup.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PLMPerformanceAnalytics.Views
{
    /// <summary>
    /// Interaction logic for ConfigImportEntityGroupSelector.xaml
    /// </summary>
    public partial class ConfigImportEntityGroupSelector : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ConfigImportEntityGroupSelector), new PropertyMetadata(default(string)));

        /// <summary>
        /// The property is typed IEnumerable with a null default, so an unset Items yields null
        /// rather than an empty sequence.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register(nameof(Items), typeof(IEnumerable), typeof(ConfigImportEntityGroupSelector), new PropertyMetadata(default(string)));

        /// <summary>
        /// The flag binds two-way by default, so changes made in the control flow back to a bound
        /// source without an explicit Mode.
        /// </summary>
        public static readonly DependencyProperty AllSelectedProperty =
            DependencyProperty.Register(nameof(AllSelected), typeof(bool), typeof(ConfigImportEntityGroupSelector), new FrameworkPropertyMetadata(defaultValue: false, flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public IEnumerable Items
        {
            get => (IEnumerable)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public bool AllSelected
        {
            get => (bool)GetValue(AllSelectedProperty);
            set => SetValue(AllSelectedProperty, value);
        }

        public ConfigImportEntityGroupSelector()
        {
            InitializeComponent();
        }
    }
}
