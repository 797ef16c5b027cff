using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace Selnerix.TouchControls
{
    /// <summary>
    /// Defines an observable collection of button base derived commands usable for a MessageDialog popup.
    /// </summary>
    public class CommandsCollection : ObservableCollection<ButtonBase>
    {
    }
}
