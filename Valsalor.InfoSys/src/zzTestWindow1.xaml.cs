/*
 * Window whose private Test method makes RootGrid visible once InitializeComponent has built it.
 */
namespace Valsalor.InfoSys
{
    public partial class zzTestWindow1 : System.Windows.Window
    {
        public zzTestWindow1()
        {
            InitializeComponent();
        }

        private void Test()
        {
            RootGrid.Visibility = System.Windows.Visibility.Visible;
        }
    }
}
