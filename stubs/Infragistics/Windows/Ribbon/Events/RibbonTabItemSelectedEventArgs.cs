// Stand-in for Infragistics' RibbonTabItemSelectedEventArgs (Infragistics.Windows.Ribbon.Events).
namespace Infragistics.Windows.Ribbon.Events;

public class RibbonTabItemSelectedEventArgs : EventArgs
{
    public RibbonTabItemSelectedEventArgs(RibbonTabItem newSelectedRibbonTabItem)
    {
        NewSelectedRibbonTabItem = newSelectedRibbonTabItem;
    }

    public RibbonTabItem NewSelectedRibbonTabItem { get; }
}
