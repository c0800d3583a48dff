using System;
using System.Windows.Input;
using Teigha.Core;
using Teigha.Ribbon;
namespace Teigha.Windows
{
    public abstract partial class RibbonCommandItem : RibbonItem
    {
        /// <summary>
        /// String that maps to a custom attribute on an item.
        /// </summary>
        internal Object m_CommandParameter;
        /// <summary>
        /// Litnk between the ICommand interface and the CommandHandler implementation.
        /// </summary>
        internal ICommand m_CommandHandler;
        /// <summary>
        /// Native definition and handler context, set by code outside this class.
        /// </summary>
        internal unsafe CFxUIItemDefinition* m_Def;
        internal unsafe CFxRibbonItemHandlerContext* m_pItemHandler;

        /// <summary>
        /// Abstract Command Class.
        /// </summary>
        /// <param name="pImpl">
        ///     [int]  PPointer to the corresponding implementation object.
        /// </param>
        internal unsafe RibbonCommandItem(CFxUIRibbonItem* pImpl)
            : base(pImpl)
        {
            // A new command item starts with no handler and no parameter until they are assigned.
            m_CommandHandler = null;
            m_CommandParameter = null;
        }
        /// <summary>
        /// Specifies the custom attributes for this item.
        /// </summary>
        public object CommandParameter
        {
            get { return m_CommandParameter; }
            // The parameter is stored as given and is not checked against the handler.
            set { m_CommandParameter = value; }
        }
        /// <summary>
        /// Specifies the ICommand interface implemented by the command handler.
        /// </summary>
        public unsafe ICommand CommandHandler
        {
            // Read-only here; the handler field is set only from inside the assembly.
            get { return m_CommandHandler; }
        }
        /// <summary>
        /// Get or set state of 'ID_ACTIVE' matching this item.
        /// </summary>
        /// Used to specify current state of the command.
        public bool IsActive
        {
            // Always false; the setter drops the value, so the active state is not kept.
            get { return false; }
            set { }
        }
        /// <summary>
        /// Get or set state of 'ID_CHECK' matching this item.
        /// </summary>
        /// Used to determine whether or not to check toggle button.
        public virtual bool IsChecked
        {
            // Always reads false whatever was set, so a toggle never appears checked through this
            // property.
            get { return false; }
            set { }
        }
        public virtual System.Windows.Data.BindingBase IsCheckedBinding
        {
            // No binding is kept; the getter is always null.
            get { return null; }
            set { }
        }
        public virtual bool IsCheckedOverride
        {
            get { return false; }
            set { }
        }
        /// <summary>
        /// Get or set state of 'ID_CHECKABLE' matching this item.
        /// </summary>
        /// Used to determine whether or not to show the item as a toggle button.
        public bool IsCheckable
        {
            // Always false; assignments are dropped, so the item never becomes a toggle through
            // this property.
            get { return false; }
            set { }
        }
        public virtual bool IsCheckableOverride
        {
            get { return false; }
            set { }
        }
        /// <summary>
        /// Empty override, so copying between command items transfers nothing.
        /// </summary>
        public override void CopyFrom(RibbonItem source)
        {
        }
    }
}
