/*
 * Supplies a quick-access toolbar source over ToolBarSource, keyed by QuickAccessStandardCommands.
 * Apart from CustomizeVisibilityItems, which returns m_pRibbonItemColl, each getter returns a
 * fixed All, false or null and each setter discards its value, so writes never change later reads.
 * Each method returns null or false or does nothing, whatever its arguments.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Teigha.Windows.ToolBars
{
    /// <summary>
    /// Members take implicit values in listed order, All = 0 through Undo = 6, so
    /// default(QuickAccessStandardCommands) is All.
    /// </summary>
    public enum QuickAccessStandardCommands { All, New, None, Open, Redo, Save, Undo };

    public class QuickAccessToolBarSource : ToolBarSource
    {        
        /// <summary>
        /// Returns the m_pRibbonItemColl field as it stands; the only property here whose result is
        /// not a constant.
        /// </summary>
        public override RibbonItemCollection CustomizeVisibilityItems
        {
            get { return m_pRibbonItemColl; }
        }

        /// <summary>
        /// Reads always give All; the empty setter drops any assigned value.
        /// </summary>
        public QuickAccessStandardCommands DefaultCommands 
        { 
            get { return QuickAccessStandardCommands.All; }
            set {}
        }

        public bool IsBelowRibbonCommandVisible 
        {
            // U1 marshals the bool as one byte, 0 or 1, across native calls instead of the default
            // four-byte Win32 BOOL; the same holds for every MarshalAs U1 below.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
            [param: MarshalAs(UnmanagedType.U1)]
            set {}
        }

        public bool IsMenuBarVisible 
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
            [param: MarshalAs(UnmanagedType.U1)]
            set {} 
        }

        public bool IsShowMenuBarCommandVisible 
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
            [param: MarshalAs(UnmanagedType.U1)]
            set {}
        }

        public bool MultipleRedo 
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
            [param: MarshalAs(UnmanagedType.U1)]
            set {}
        }

        public bool MultipleUndo 
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return false; }
            [param: MarshalAs(UnmanagedType.U1)]
            set {}
        }

        public static string ShowMenuBarCommandId 
        { 
            get  { return null; }
        }

        public IEnumerable<RibbonItem> StandardCommands 
        { 
            get { return null; } 
        }

        public override void CopyFrom(ToolBarSource toolBarSource)
        {           
        }

        public RibbonItem FindStandardCommand(QuickAccessStandardCommands commandId)
        {
            return null;
        }

        public override RibbonCommandItemCollection GetContextMenuContent(RibbonItem item)
        {
            return null;
        }

        /// <summary>
        /// Returns null for any object, and GetObjectFromCookie returns null for any cookie, so no
        /// round trip between the two yields an object.
        /// </summary>
        public string GetCookieForObject(object obj)
        {
            return null;
        }

        public object GetObjectFromCookie(string cookie)
        {
            return null;
        }

        public void InsertStandardItem(QuickAccessStandardCommands commandId, RibbonItem item)
        {
        }

        /// <summary>
        /// Returns without touching e, leaving it as the caller built it; OnCanInsertItem and
        /// OnCanRemoveItem do the same.
        /// </summary>
        public override void OnCanClearItems(object sender, ValidateItemEventArgs e)
        {
        }

        public override void OnCanInsertItem(object sender, ValidateItemEventArgs e)
        {
        }

        public override void OnCanRemoveItem(object sender, ValidateItemEventArgs e)
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool ReplaceStandardItem(QuickAccessStandardCommands commandId, RibbonItem newItem)
        {
            return false;
        }

        public void SetStandardCommand(QuickAccessStandardCommands commandId, ICommand command)
        {
        }

        public void ShowMenuBar(RibbonMenuItem menuItem, [MarshalAs(UnmanagedType.U1)]bool isVisible)
        {
        }

        public static string StandardCommandId(QuickAccessStandardCommands commandId)
        {
            return null;
        }

        /// <summary>
        /// Each assignment stores the member's own name as its text, e.g. MultipleRedoPropertyName
        /// becomes "MultipleRedoPropertyName".
        /// </summary>
        static QuickAccessToolBarSource()
        {
            IsMenuBarVisiblePropertyName = "IsMenuBarVisiblePropertyName";
            MultipleRedoPropertyName = "MultipleRedoPropertyName";
            MultipleUndoPropertyName = "MultipleUndoPropertyName";
            PersistenceOverridePropertyName = "PersistenceOverridePropertyName";
        }
    }
}
