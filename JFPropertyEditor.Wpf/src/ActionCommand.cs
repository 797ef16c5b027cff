using System;
using System.Windows.Input;


namespace JFPropertyEditor.Wpf
{
    /// <summary>
    /// MVVM Command fuer die Verwendung im XAML
    /// </summary>
    internal class ActionCommand : ICommand
    {
        /// <summary>
        /// Commands without a parameter. The argument given to CanExecute and Execute is ignored.
        /// </summary>
        private readonly Action executeAction;

        private readonly Func<bool> canExecuteFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Methode die ausgefuehrt werden soll.</param>
        public ActionCommand(Action execute)
        {
            executeAction = execute;
            canExecuteFunc = () => true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Methode die ausgefuehrt werden soll.</param>
        /// <param name="canExecute">Methode die entscheidet, ob das Command aktiviert werden soll (Aufruf bei jedem PropertyChangedEvent).</param>
        public ActionCommand(Action execute, Func<bool> canExecute)
        {
            executeAction = execute;
            canExecuteFunc = canExecute;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteFunc();
        }

        public void Execute(object parameter)
        {
            executeAction();
        }

        /// <summary>
        /// Raised only through RaiseCanExecuteChanged and not hooked to CommandManager, so callers
        /// must raise it when the state changes.
        /// </summary>
        public event EventHandler CanExecuteChanged; 
    }

    /// <summary>
    /// MVVM Command fuer die Verwendung im XAML. Mit generic-Parameter.
    /// </summary>
    internal class ActionCommand<TParam> : ICommand
    {
        private readonly Action<TParam> executeAction;

        private readonly Func<TParam, bool> canExecuteFunc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Methode die ausgefuehrt werden soll.</param>
        public ActionCommand(Action<TParam> execute)
        {
            executeAction = execute;
            canExecuteFunc = x => true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="execute">Methode die ausgefuehrt werden soll.</param>
        /// <param name="canExecute">Methode die entscheidet, ob das Command aktiviert werden soll (Aufruf bei jedem PropertyChangedEvent).</param>
        public ActionCommand(Action<TParam> execute, Func<TParam, bool> canExecute)
        {
            executeAction = execute;
            canExecuteFunc = canExecute;
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            var tparam = parameter is TParam ? (TParam)parameter : default(TParam);
            return canExecuteFunc(tparam);
        }

        public void Execute(object parameter)
        {
            var tparam = parameter is TParam ? (TParam)parameter : default(TParam);
            executeAction(tparam);
        }

        public event EventHandler CanExecuteChanged; 
    }
}
