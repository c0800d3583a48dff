/*
 * Gives access to an application menu's content and exposes a SubMenuOpening event whose
 * subscribers are kept in one multicast delegate field. Handlers added through the public event
 * run only when internal code calls raise_SubMenuOpening, and they run in the order they were
 * added. Removing a handler that was never added leaves the field unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Markup;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    public class ApplicationMenu
    {
        internal EventHandler<EventArgs> m_pSubMenuOpening;
        internal unsafe CFxUIWorkspace* m_pCurrentWorkSpace;
        internal ApplicationMenuItemCollection m_ApplicationMenuItemCol;
        internal MenuContent m_pMenuContent;
        public event EventHandler<EventArgs> SubMenuOpening
        {
            add
            {
                m_pSubMenuOpening = (EventHandler<EventArgs>)EventHandler<EventArgs>.Combine(m_pSubMenuOpening, value);
            }
            remove
            {
                m_pSubMenuOpening = (EventHandler<EventArgs>)EventHandler<EventArgs>.Remove(m_pSubMenuOpening, value);
            }
        }
        /// <summary>
        /// Raises the SubMenuOpening event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  An EventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_SubMenuOpening(object sender, EventArgs e)
        {
            // With no subscribers the delegate field is null, so this check skips the call rather
            // than invoking null.
            if (m_pSubMenuOpening != null)
            {
                m_pSubMenuOpening(sender, e);
            }
        }
        public MenuContent MenuContent
        {
            // Returns m_pMenuContent as stored; nothing in this class assigns it, so it stays null
            // unless other code sets it.
            get { return m_pMenuContent; }
        }
    }
}
