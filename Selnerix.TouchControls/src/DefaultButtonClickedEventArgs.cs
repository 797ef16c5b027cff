/*
 * Event data that carries which default button of a dialog was clicked, in a read-only field set
 * once by the constructor.
 */
using System;

namespace Selnerix.TouchControls
{
    public class DefaultButtonClickedEventArgs : EventArgs
    {
        /* PUBLIC */
        /* PUBLIC - Attributes */
        public readonly MessageDialogDefaultButton ButtonType;

        /* PUBLIC - Constructors */
        public DefaultButtonClickedEventArgs(MessageDialogDefaultButton buttonType)
        {
            ButtonType = buttonType;
        }
    }
}
