using System;
using System.Windows.Controls;
using System.Windows.Threading;

using Teigha.Internal;
using Teigha.Internal.Windows;

namespace Teigha.Ribbon
{
    /// <summary>
    /// RibbonPaletteSet
    /// </summary>
    public class RibbonPaletteSet
    {
        /// <summary>
        /// Backing delegate for WorkspaceLoaded. It is null while no handler is attached.
        /// </summary>
        private EventHandler<System.EventArgs> m_pWorkspaceLoaded;

        internal Windows.RibbonControl m_pRibbonControl;
        /// <summary>
        /// Internal, so add-ins reach the single instance through RibbonServices.RibbonPaletteSet.
        /// </summary>
        internal RibbonPaletteSet()
        {
            // Created eagerly, so RibbonControl never returns null.
            m_pRibbonControl = new Windows.RibbonControl();
        }

        /// <summary>
        /// Get an instance of the ribbon control.
        /// </summary>
        public Windows.RibbonControl RibbonControl
        {
            get { return m_pRibbonControl; }
        }

        /// <summary>
        /// Sent after the current workspace has been loaded and its UI has been initialized.
        /// </summary>
        public event EventHandler<System.EventArgs> WorkspaceLoaded
        {
            add
            {
                m_pWorkspaceLoaded += value;
            }
            remove
            {
                m_pWorkspaceLoaded -= value;
            }
        }
        /// <summary>
        /// Handlers run synchronously, in the order they were added, on the thread that raises the
        /// event.
        /// </summary>
        internal void raise_WorkspaceLoaded(object sender, System.EventArgs e)
        {
            // The delegate is null when no handler is attached, so invoking it unchecked would
            // throw.
            if (m_pWorkspaceLoaded != null)
                m_pWorkspaceLoaded(sender, e);
        }
    }
}
