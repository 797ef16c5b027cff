using VALSALOR.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// ViewModel to simplify usage of the InfoSys module for the frontend.
    /// </summary>
    public class InfoSysViewModel : InfoSysBase<System.Windows.Controls.TextBox, System.Windows.Controls.Primitives.StatusBar, InfoSys_uc>, IInfoSysPanel, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged. The explicit add/remove accessors route
        /// subscriptions here so OnPropertyChanged can raise it directly.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEvent;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add { PropertyChangedEvent += value; }
            remove { PropertyChangedEvent -= value; }
        }

        // 
        // Constructors
        // 

        public InfoSysViewModel(InfoSys_uc InfoSysPanel, int printTimer_ms_p = 500) :
            base(InfoSysPanel, printTimer_ms_p)
        { }

        public InfoSysViewModel(InfoSys_uc InfoSysPanel, object DebugSettings_p, int printTimer_ms_p = 500) :
            base(InfoSysPanel, DebugSettings_p, printTimer_ms_p, true)
        {
        }

        public InfoSysViewModel(InfoSys_uc InfoSysPanel, JF_Appl_DebugSetting_cls DebugSettings_p, int printTimer_ms_p = 500) :
            base(InfoSysPanel, DebugSettings_p, printTimer_ms_p)
        { }

        /// <summary>
        /// Builds a default JF_Appl_DebugSetting_cls, so callers without debug settings still reach
        /// the full constructor below.
        /// </summary>
        public InfoSysViewModel(System.Windows.Controls.Primitives.StatusBar StatusBarDest_p, System.Windows.Controls.TextBox TextBoxDest_p, int printTimer_ms_p = 500) :
            this(StatusBarDest_p, TextBoxDest_p, new JF_Appl_DebugSetting_cls(), printTimer_ms_p)
        { }


        /// <summary>
        /// InfoSysViewModel constructor to init the InfoSys module with the usual parameters (textbox, statusbar, debugsettings for logging) plus an optionnal printTimer delay.
        /// </summary>
        /// <param name="StatusBar_p">StatusBar object on the Form</param>
        /// <param name="TextBox_p">Textbox object on the Form</param>
        /// <param name="DebugSettings_in">Debug settings object taking care of the Debug.Print activation and formatting</param>
        /// <param name="printTimer_ms_p">Optional minimum print timer in milliseconds</param>
        public InfoSysViewModel(System.Windows.Controls.Primitives.StatusBar StatusBar_p, System.Windows.Controls.TextBox TextBox_p, JF_Appl_DebugSetting_cls DebugSettings_in, int printTimer_ms_p = 500) :
            base(StatusBar_p, TextBox_p, DebugSettings_in, printTimer_ms_p)
        { }


        /// <summary>
        /// Supplies the WPF wrapper for the base class's generic TextBox slot. Each call creates a
        /// new wrapper.
        /// </summary>
        protected override TextBoxControlWrapper<System.Windows.Controls.TextBox> GetTextBoxControlWrapper( System.Windows.Controls.TextBox controlInstance )
        {
            return new TextBoxControlWrapper( controlInstance );
        }

        /// <summary>
        /// Each StatusBarControlWrapper keeps its own panel and progress-bar cache, so a new
        /// instance searches the visual tree again.
        /// </summary>
        protected override StatusBarControlWrapper<System.Windows.Controls.Primitives.StatusBar> GetStatusBarControlWrapper( System.Windows.Controls.Primitives.StatusBar controlInstance )
        {
            return new StatusBarControlWrapper( controlInstance );
        }

        // Optional: Implement INotifyPropertyChanged for data binding
        private void OnPropertyChanged( string propertyName )
        {
            var e = new PropertyChangedEventArgs( propertyName );
            // Does nothing when there are no subscribers.
            PropertyChangedEvent?.Invoke( this, e );
        }
    }
}
