using System;

namespace Valsalor.InfoSys
{
    /// <summary>
    /// What the text box and status bar wrappers share: the control, its tag and name, redrawing, and getting onto
    /// the control's thread (GetInvokeRequired, BeginInvoke, Invoke).
    /// </summary>
    public abstract class ControlWrapper<T>
    {
        protected ControlWrapper( T control )
        {
            ControlInstance = control;
        }

        public T ControlInstance { get; }

        public abstract object GetTag( T controlInstance_in );
        public abstract void SetTag( T controlInstance_in, object value );
        public abstract string GetName( T controlInstance_in );
        public abstract void ForceRedraw();

        public abstract bool GetInvokeRequired( T controlInstance_in );
        public abstract IAsyncResult BeginInvoke( T controlInstance_in, Delegate method, params object[] args );
        public abstract object Invoke( T controlInstance_in, Delegate method, params object[] args );
    }
}
