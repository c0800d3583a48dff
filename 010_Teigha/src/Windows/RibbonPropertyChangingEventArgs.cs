/*
 * Event data with a proposed property value; m_Value starts null and nothing here stores into it.
 */
using System;
namespace Teigha.Windows
{
    public class RibbonPropertyChangingEventArgs : EventArgs, IDisposable
    {
        private Object m_Value;
        public RibbonPropertyChangingEventArgs()
        { }
        void DisposeManagedResources()
        {
        }
        public object NewValue
        {
            get { return this.m_Value; }
            set
            {
                // This throws Teigha.Runtime.Exception for any reference other than the stored
                // one, so the only assignment that succeeds is null.
                if (value != this.m_Value)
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
