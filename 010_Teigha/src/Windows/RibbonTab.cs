using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Teigha.Core;
using Teigha.Ribbon;
using Teigha.Internal.Windows;
namespace Teigha.Windows
{
    /// <summary>
    /// Managed face of a native ribbon tab; it does not free the native tab itself.
    /// </summary>
    public class RibbonTab : IDisposable
    {
        /// <summary>
        /// Wraps CFxUIRibbonTab.
        /// </summary>
        internal unsafe CFxUIRibbonTab* m_pImpl;
        internal RibbonPanelCollection m_Panels;
        internal string m_Id;
        internal int m_Data;
        internal EventHandler m_pActivated;
        internal EventHandler<HostEventArgs> m_pHostEvent;
        /// The RibbonTab only wraps the CFxUIRibbonTab.
        internal unsafe RibbonTab(CFxUIRibbonTab* pImpl)
        {
            // The pointer is stored as given; ownership stays with the native side.
            m_pImpl = pImpl;
        }
        /// <summary>
        /// Dispose pattern implementation helper method.
        /// </summary>
        /// Panels will be disposed explicitly.
        void DisposeManagedResources()
        {
            // Disposing the tab cascades to the panel collection, but only when that collection
            // implements IDisposable.
            IDisposable pDisposable = m_Panels as IDisposable;
            if (pDisposable != null)
            {
                pDisposable.Dispose();
            }
        }
        /// <summary>
        /// Gets the container which this item is placed in instance.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        public RibbonControl RibbonControl
        {
            // Every tab reports the same shared control from the ribbon services, not a per-tab
            // owner.
            get { return RibbonServices.RibbonPaletteSet.RibbonControl; }
        }
        public event EventHandler Activated
        {
            add
            {
                // Combine keeps earlier subscribers, so adding the same handler twice makes it run
                // twice.
                m_pActivated = (EventHandler)EventHandler.Combine(m_pActivated, value);
            }
            remove
            {
                m_pActivated = (EventHandler)EventHandler.Remove(m_pActivated, value);
            }
        }
        /// <summary>
        /// Raises the Activated event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  An EventArgs object that
        ///           contains the event data.
        /// </param>
        [SpecialName]
        internal void raise_Activated(object sender, EventArgs e)
        {
            // With no subscribers the delegate is null, so raising without this check would throw.
            if (m_pActivated != null)
            {
                m_pActivated(sender, e);
            }
        }
        public event EventHandler<HostEventArgs> HostEvent
        {
            add
            {
                // Handlers are kept in a plain field and combined without locking, so add and
                // remove are not thread safe.
                m_pHostEvent = (EventHandler<HostEventArgs>)EventHandler<HostEventArgs>.Combine(m_pHostEvent, value);
            }
            remove
            {
                m_pHostEvent = (EventHandler<HostEventArgs>)EventHandler<HostEventArgs>.Remove(m_pHostEvent, value);
            }
        }
        /// <summary>
        /// Raises the HostEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A HostEventArgs object that
        ///           contains the event data.
        /// </param>
        [SpecialName]
        internal void raise_HostEvent(object sender, HostEventArgs e)
        {
            // With no subscribers the delegate is null, so raising without this check would throw.
            if (m_pHostEvent != null)
            {
                m_pHostEvent(sender, e);
            }
        }
        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        /// <param name="fDisposing">
        /// [in] Indicates if this invocation comes from IDispose.Dispose or finalize.
        /// </param>
        protected virtual void Dispose(bool fDisposing)
        {
            // Managed members are touched only on explicit disposal, since during finalization
            // they may already be collected.
            if (fDisposing)
            {
                DisposeManagedResources();
            }
        }
        /// <summary>
        /// Dispose method of IDispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after a full dispose keeps the object from being cleaned up
            // a second time.
            GC.SuppressFinalize(this);
        }
    }
}
