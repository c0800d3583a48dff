using System;
using System.Collections.Generic;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows.ToolBars
{
    [System.Reflection.DefaultMember("Item")]
    public class ValidatingRibbonItemCollection : RibbonItemCollection
    {
        /// <summary>
        /// One delegate per validation kind; each is raised by its matching raise_ method.
        /// </summary>
        private EventHandler<ValidateItemEventArgs> m_pCanClearItemsEvent;
        private EventHandler<ValidateItemEventArgs> m_pCanInsertItemEvent;
        private EventHandler<ValidateItemEventArgs> m_pCanMoveItemEvent;
        private EventHandler<ValidateItemEventArgs> m_pCanRemoveItemEvent;
        private EventHandler<ValidateItemEventArgs> m_pCanSetItemEvent;
        public ValidatingRibbonItemCollection()
        { }
        /// <summary>
        /// Empty overrides: clear, insert, move, remove and set all leave the contents unchanged,
        /// and no base change notification is raised.
        /// </summary>
        protected override void ClearItems()
        { }
        protected override void InsertItem(int index, RibbonItem item)
        { }
        protected override void MoveItem(int oldIndex, int newIndex)
        { }
        protected override void RemoveItem(int index)
        { }
        protected override void SetItem(int index, RibbonItem item)
        { }
        public event EventHandler<ValidateItemEventArgs> CanClearItemsEvent
        {
            add
            {
                // Combine does not remove duplicates, so a handler added twice is called twice.
                m_pCanClearItemsEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Combine(m_pCanClearItemsEvent, value);
            }
            remove
            {
                m_pCanClearItemsEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Remove(m_pCanClearItemsEvent, value);
            }
        }
        /// <summary>
        /// Raises the CanClearItemsEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A ValidateItemEventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_CanClearItemsEvent(object sender, ValidateItemEventArgs e)
        {
            // Skipped when nothing is subscribed; the null check keeps the call from throwing.
            if (m_pCanClearItemsEvent != null)
            {
                m_pCanClearItemsEvent(sender, e);
            }
        }
        public event EventHandler<ValidateItemEventArgs> CanInsertItemEvent
        {
            add
            {
                // Combine does not remove duplicates, so a handler added twice is called twice.
                m_pCanInsertItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Combine(m_pCanInsertItemEvent, value);
            }
            remove
            {
                m_pCanInsertItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Remove(m_pCanInsertItemEvent, value);
            }
        }
        /// <summary>
        /// Raises the CanInsertItemEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A ValidateItemEventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_CanInsertItemEvent(object sender, ValidateItemEventArgs e)
        {
            // Skipped when nothing is subscribed; the null check keeps the call from throwing.
            if (m_pCanInsertItemEvent != null)
            {
                m_pCanInsertItemEvent(sender, e);
            }
        }
        public event EventHandler<ValidateItemEventArgs> CanMoveItemEvent
        {
            add
            {
                // Combine does not remove duplicates, so a handler added twice is called twice.
                m_pCanMoveItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Combine(m_pCanMoveItemEvent, value);
            }
            remove
            {
                m_pCanMoveItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Remove(m_pCanMoveItemEvent, value);
            }
        }
        /// <summary>
        /// Raises the CanMoveItemEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A ValidateItemEventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_CanMoveItemEvent(object sender, ValidateItemEventArgs e)
        {
            // Skipped when nothing is subscribed; the null check keeps the call from throwing.
            if (m_pCanMoveItemEvent != null)
            {
                m_pCanMoveItemEvent(sender, e);
            }
        }
        public event EventHandler<ValidateItemEventArgs> CanRemoveItemEvent
        {
            add
            {
                // Combine does not remove duplicates, so a handler added twice is called twice.
                m_pCanRemoveItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Combine(m_pCanRemoveItemEvent, value);
            }
            remove
            {
                m_pCanRemoveItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Remove(m_pCanRemoveItemEvent, value);
            }
        }
        /// <summary>
        /// Raises the CanRemoveItemEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A ValidateItemEventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_CanRemoveItemEvent(object sender, ValidateItemEventArgs e)
        {
            // Skipped when nothing is subscribed; the null check keeps the call from throwing.
            if (m_pCanRemoveItemEvent != null)
            {
                m_pCanRemoveItemEvent(sender, e);
            }
        }
        public event EventHandler<ValidateItemEventArgs> CanSetItemEvent
        {
            add
            {
                // Combine does not remove duplicates, so a handler added twice is called twice.
                m_pCanSetItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Combine(m_pCanSetItemEvent, value);
            }
            remove
            {
                m_pCanSetItemEvent = (EventHandler<ValidateItemEventArgs>)EventHandler<ValidateItemEventArgs>.Remove(m_pCanSetItemEvent, value);
            }
        }
        /// <summary>
        /// Raises the CanSetItemEvent event.
        /// </summary>
        /// <param name="sender">
        ///     [in]  The event source.
        /// </param>
        /// <param name="e">
        ///     [in]  A ValidateItemEventArgs object that
        ///           contains the event data.
        /// </param>
        [System.Runtime.CompilerServices.SpecialName]
        internal void raise_CanSetItemEvent(object sender, ValidateItemEventArgs e)
        {
            // Skipped when nothing is subscribed; the null check keeps the call from throwing.
            if (m_pCanSetItemEvent != null)
            {
                m_pCanSetItemEvent(sender, e);
            }
        }
    }
}
