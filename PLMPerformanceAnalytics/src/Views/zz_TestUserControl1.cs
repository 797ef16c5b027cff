/*
 * Loads its markup-defined content and nothing more.
 */
using System.Windows.Controls;


namespace PLMPerformanceAnalytics.Views {
  public partial class zz_TestUserControl1 : UserControl {

    public zz_TestUserControl1() {
      InitializeComponent();
    }

  }
}
