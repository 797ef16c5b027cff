/*
 * Code-behind for ContentView that only loads its XAML.
 */
namespace PLMPerformanceAnalytics.Views;

public partial class ContentView
{
    public ContentView()
    {
        this.InitializeComponent();
    }
}
