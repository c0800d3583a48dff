/*
 * Event data that carries a ribbon item, with an IDisposable pattern whose cleanup step does
 * nothing.
 */
using System;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    public class RibbonItemEventArgs :EventArgs , IDisposable
    {
        private RibbonItem m_Item;
        public  RibbonItemEventArgs ()
        { }
        void DisposeManagedResources()
        {
        }
        public RibbonItem Item
        {
            get { return this.m_Item; }
            set
            {
                // The setter stores nothing; it throws Teigha.Runtime.Exception for any reference
                // other than the current one, and since m_Item starts null, only assigning null
                // succeeds.
                if (value != this.m_Item)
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
