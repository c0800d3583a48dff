/*
 * Event data with new and old property values plus an IDisposable pattern. Both values start null,
 * and no member here changes them.
 */
using System;
namespace Teigha.Windows
{
    public class RibbonPropertyChangedEventArgs : EventArgs, IDisposable
    {
        private Object m_NewValue;
        private Object m_OldValue;
        public RibbonPropertyChangedEventArgs()
        { }
        void DisposeManagedResources()
        {
        }
        public object NewValue
        {
            get { return m_NewValue; }
            set
            {
                // Object != compares references, so a value that is equal but a different
                // instance, such as a second boxed 5, throws; only the current reference,
                // initially null, passes.
                if (value != this.m_NewValue)
                {
                    throw new Teigha.Runtime.Exception();
                }
            }
        }
        public object OldValue
        {
            get { return m_OldValue; }
            set
            {
                if (value != this.m_OldValue)
                {
                    throw new Teigha.Runtime.Exception();
                }
            }
        }
        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                DisposeManagedResources();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
