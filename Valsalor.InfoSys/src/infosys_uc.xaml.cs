using System;
using System.Windows;
using System.Windows.Controls;
using VALSALOR.Tools;

namespace Valsalor.InfoSys
{
    public partial class InfoSys_uc : System.Windows.Controls.UserControl, InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc>.IInfoSysControl
    {
        /// <summary>Timer used to update the Datetime clock with the real-time value</summary>
        private readonly System.Windows.Threading.DispatcherTimer clockTimer;
        private DateTime lastDisplayedTime;


        /// <summary>Dependency property to hide/show the statusbar </summary>
        public static readonly DependencyProperty StatusBarVisibilityProperty =
            DependencyProperty.Register( "StatusBarVisibility", typeof( Visibility ), typeof( InfoSys_uc ), new PropertyMetadata( Visibility.Visible ) );

        public InfoSys_uc()
        {
            // Background priority runs ticks after pending input and render work, so under load
            // the clock can fire late but never holds up the UI.
            this.clockTimer = new System.Windows.Threading.DispatcherTimer( System.Windows.Threading.DispatcherPriority.Background );

            this.InitializeComponent();

            // Once the GUI is ready, setup the clock
            this.Loaded += ClockUpdateInitialize;
        }

        /// <summary>Set the visibility of the status bar for the InfoSys panel.</summary>
        public Visibility StatusBarVisibility
        {
            get { return ( Visibility )this.GetValue( StatusBarVisibilityProperty ); }
            set { this.SetValue( StatusBarVisibilityProperty, value ); }
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree. Unsubscribing
        /// stops a second Tick handler from being attached.
        /// </summary>
        private void ClockUpdateInitialize( object sender, RoutedEventArgs e )
        {
            // Remove the event handler so it doesn't gets called again
            this.Loaded -= ClockUpdateInitialize;

            // Initialize the clock timer
            lastDisplayedTime = DateTime.MinValue;
            // Runs once now so the date and time appear without waiting a full second. MinValue
            // above guarantees this first call writes the labels.
            this.ClockUpdate();
            clockTimer.Interval = TimeSpan.FromSeconds( 1 );
            clockTimer.IsEnabled = true;
            clockTimer.Tick += ( s, e2 ) =>
            {
                this.ClockUpdate();
            };
        }

        /// <summary>Update the Date and Time labels in the Infosys statusbar, only if needed (i.e. only update GUI when minute value changed)</summary>
        private void ClockUpdate()
        {
            var currentTime = DateTime.Now;
            // Truncates to the whole minute, e.g. 10:42:37.5 becomes 10:42:00. The comparison
            // below therefore differs only once per minute, even though the timer ticks every
            // second. The shown minute can lag the real one by up to one tick.
            currentTime = currentTime.AddTicks( -( currentTime.Ticks % TimeSpan.TicksPerMinute ) );

            // Only update GUI when needed (i.e. only if minute value changed)
            if ( DateTime.Compare( currentTime, lastDisplayedTime ) != 0 )
            {
                CurrentDateTextBlock.Text = currentTime.ToShortDateString();
                CurrentTimeTextBlock.Text = currentTime.ToShortTimeString();
                lastDisplayedTime = currentTime;
            }
        }


        private InfoSysViewModel ViewModel
        {
            // Null when the DataContext is not an InfoSysViewModel.
            get { return this.DataContext as InfoSysViewModel; }
            set { this.DataContext = value; }
        }

        InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc> InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc>.IInfoSysControl.InfosysObj
        {
            get { return ViewModel; }
            // Throws InvalidCastException for any other InfoSysBase subclass.
            set { ViewModel = ( InfoSysViewModel )value; }
        }

        TextBox InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc>.IInfoSysControl.TextBoxControl { get { return TextBox; } }
        System.Windows.Controls.Primitives.StatusBar InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc>.IInfoSysControl.StatusBarControl { get { return StatusBar; } }

    }
}
