/*
 * Managed window, drag-and-drop, menu and application-event types. NonFinalizableWindow wraps
 * native window pointers without a finalizer, and WindowOnHandle maps its stored handle back
 * through Module1.gum. Menus form a tree in which every Menu owns a MenuItemCollection backed by
 * an ArrayList, and MenuItem.OnCommand walks that tree so a command id reaches the matching leaf's
 * Click handlers. ContextMenuExtension adds a title and a Popup event to the same tree. The core
 * Application part keeps each application event in a static delegate field with an internal raise_
 * method, creates the document collection on demand, and shows WPF windows owned by a given handle
 * or by the main frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Resources;
using System.Security.Permissions;
using System.Runtime.InteropServices;

[assembly: CLSCompliant(true)]
namespace Teigha.Windows
{
    /// <summary>
    /// Window wrapper whose finalizer is switched off as soon as the base constructor returns, so
    /// its native resource is released through an explicit Dispose and not by the finalizer.
    /// </summary>
    internal class NonFinalizableWindow : Window
    {
        unsafe protected NonFinalizableWindow(HWND__* hWnd)
            : base(hWnd, true)
        {
            bool success = false;
            try
            {
                // If SuppressFinalize throws, the finally block disposes the partly built object
                // instead of leaving it registered for finalization.
                GC.SuppressFinalize(this);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    this.Dispose(true);
                }
            }            
        }

        /// <summary>
        /// Same construction pattern as the handle overload, applied to a QWidget pointer.
        /// </summary>
        unsafe public NonFinalizableWindow(QWidget* pWnd)
            : base(pWnd, true)
        {
            bool success = false;
            try
            {    
                GC.SuppressFinalize(this);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    this.Dispose(true);
                }
            }            
        }
    }

    internal class WindowOnHandle : NonFinalizableWindow
    {
        unsafe public WindowOnHandle(HWND__* hWnd) : base(hWnd) { }
       
        /// <summary>
        /// Converts the stored UnmanagedObject pointer with Module1.gum on each call; nothing is
        /// cached.
        /// </summary>
        internal sealed unsafe override QWidget* GetWnd()
        {
            IntPtr hWnd = UnmanagedObject;
            return Module1.gum(hWnd.ToPointer());
        }
    }
}

namespace Teigha.Windows
{
    /// <summary>
    /// Base for drop handlers. The enter, leave and over hooks do nothing unless overridden, and
    /// only OnDrop must be implemented.
    /// </summary>
    public abstract class DropTarget
    {
        protected DropTarget()
        {
        }

        public virtual void OnDragEnter(System.Windows.Forms.DragEventArgs e)
        {
        }

        public virtual void OnDragLeave()
        {
        }

        public virtual void OnDragOver(System.Windows.Forms.DragEventArgs e)
        {
        }

        public abstract void OnDrop(System.Windows.Forms.DragEventArgs e);
    }

    public abstract class Menu
    {
        internal MenuItemCollection m_MenuItems;

        internal unsafe CFxUIItemDefinition* m_Def;

        /// <summary>
        /// Creates this menu's own item collection with the menu as owner, so m_MenuItems is
        /// assigned before any subclass constructor body runs.
        /// </summary>
        protected Menu()
        {
            m_MenuItems = new MenuItemCollection(this);
        }

        public virtual MenuItemCollection MenuItems
        {
            // Returns the same collection instance each time, so items added through it change
            // this menu directly.
            get
            {
                return m_MenuItems;
            }
        }
    }
 
    public class MenuItem : Menu
    {
        /// <summary>
        /// Static, so one value is shared by all items; each item's own id is held in m_id.
        /// </summary>
        internal static UInt32 m_menuID = 34000;
        
        /// <summary>
        /// Command id compared by OnCommand, and only by items that have no children.
        /// </summary>
        internal UInt32 m_id;

        internal System.EventHandler m_pClickEvent;

        internal bool m_checked;

        internal bool m_enabled;

        internal System.Drawing.Icon  m_icon;

        internal string m_text;

        internal string m_value;

        internal bool m_visible;

        /// <summary>
        /// Routes a command id through the tree. An item with children forwards id to each child in
        /// order and returns without testing its own id or raising its own Click, so only childless
        /// items can fire. For example, if a parent whose children have m_id 5 and 6 receives
        /// OnCommand(6), the first child ignores it and the second raises Click with itself as
        /// sender.
        /// </summary>
        internal void OnCommand(UInt32 id)
        {
            if (this.m_MenuItems.Count > 0)
            {
                System.Collections.IEnumerator enumerator = this.m_MenuItems.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        // Throws InvalidCastException if a non-MenuItem object was stored through
                        // the collection's IList interface.
                        MenuItem mi = (MenuItem)enumerator.Current;
                        mi.OnCommand(id);
                    }
                    return;
                }
                finally
                {
                    // Disposes the enumerator when it implements IDisposable, as a foreach loop
                    // would.
                    IDisposable disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }

            if (id != this.m_id)
            {
                return;
            }
            // The delegate field is null when no handler is subscribed, so it is checked before
            // invoking.
            if (this.m_pClickEvent != null)
            {
                m_pClickEvent(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises Click with a null sender and the caller's arguments, unlike OnCommand, which
        /// passes the item itself and EventArgs.Empty. It looks at neither children nor ids.
        /// </summary>
        internal void FireClick(System.EventArgs e)
        {
            if (this.m_pClickEvent != null)
            {
                m_pClickEvent(null, e);
            }
        }

        /// <summary>
        /// Plain stored flag, and setting it notifies no one. The U1 attributes marshal the bool as
        /// a single byte.
        /// </summary>
        public bool Checked
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_checked;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_checked = value;
            }
        }

        public bool Enabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_enabled;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_enabled = value;
            }
        }
        
        public bool Visible
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_visible;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_visible = value;
            }
        }

        public System.Drawing.Icon Icon
        {
            get
            {
                return null;
            }
            set
            {
                this.m_icon = value;
            }
        }

        public event System.EventHandler Click
        {
            add
            {
                // Combine appends the handler, so handlers run in subscription order, and
                // subscribing the same handler twice makes it run twice.
                m_pClickEvent = (System.EventHandler)System.Delegate.Combine(m_pClickEvent, value);
            }
            remove
            {
                // Remove drops the last matching occurrence and leaves the field null once the
                // final handler is gone. Removing an absent handler changes nothing.
                m_pClickEvent = (System.EventHandler)System.Delegate.Remove(m_pClickEvent, value);
            }
        }
    }

    /// <summary>
    /// Non-generic list of menu items over an ArrayList. Each operation exists twice, as a typed
    /// public member and as an explicit IList member taking object, and both reach the same list.
    /// The object forms can therefore store values that are not MenuItem, which later fail the cast
    /// in the typed indexer and in MenuItem.OnCommand. Duplicates and null are accepted, and items
    /// keep insertion order.
    /// </summary>
    public sealed class MenuItemCollection : System.Collections.IList
    {
        private protected Menu m_owner;

        private protected System.Collections.ArrayList m_list;

        public MenuItemCollection(Menu owner)
        {
            this.m_owner = owner;
            this.m_list = new System.Collections.ArrayList();
        }

        int System.Collections.IList.Add(object value)
        {
            return this.m_list.Add(value);
        }

        /// <summary>
        /// Returns the index where the item was stored, which equals the count before the call;
        /// adding to an empty collection returns 0.
        /// </summary>
        public int Add(MenuItem value)
        {
            return this.m_list.Add(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        bool System.Collections.IList.Contains(object value)
        {
            return this.m_list.Contains(value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Contains(MenuItem value)
        {
            // Matching uses Equals, which MenuItem does not override, so an item is found only by
            // reference.
            return this.m_list.Contains(value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return this.m_list.IndexOf(value);
        }

        public int IndexOf(MenuItem value)
        {
            // Returns -1 when the item is absent and the first index when it appears more than
            // once.
            return this.m_list.IndexOf(value);
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            this.m_list.Insert(index, value);
        }

        public void Insert(int index, MenuItem value)
        {
            // index may equal Count to append; any value outside 0 to Count throws
            // ArgumentOutOfRangeException.
            this.m_list.Insert(index, value);
        }

        void System.Collections.IList.Remove(object value)
        {
            this.m_list.Remove(value);
        }

        public void Remove(MenuItem value)
        {
            // Removes only the first occurrence and does nothing if the item is absent.
            this.m_list.Remove(value);
        }

        void System.Collections.ICollection.CopyTo(System.Array arr, int index)
        {
            this.m_list.CopyTo(arr, index);
        }

        public void CopyTo(MenuItem[] arr, int index)
        {
            // Throws if arr is too short to hold Count items starting at index.
            this.m_list.CopyTo(arr, index);
        }

        public void Clear()
        {
            this.m_list.Clear();
        }

        public void RemoveAt(int index)
        {
            this.m_list.RemoveAt(index);
        }

        public IEnumerator GetEnumerator()
        {
            return this.m_list.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return this.m_list.Count;
            }
        }

        public bool IsFixedSize
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// index must lie in 0 to Count-1, otherwise ArgumentOutOfRangeException is thrown. The
        /// getter's cast also throws for a non-MenuItem entry stored through the object interface.
        /// </summary>
        public MenuItem this[int index]
        {
            get
            {
                return (MenuItem)this.m_list[index];
            }
            set
            {
                this.m_list[index] = value;
            }
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                return this.m_list[index];
            }
            set
            {
                this.m_list[index] = value;
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // The list takes no locks, so callers on several threads must coordinate access
                // themselves.
                return false;
            }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Menu with a title and a Popup event, whose entries are the inherited MenuItems collection.
    /// </summary>
    public class ContextMenuExtension : Menu
    {
        private System.EventHandler m_pPopupEvent;

        private string m_title;

        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public event System.EventHandler Popup
        {
            add
            {
                m_pPopupEvent = (System.EventHandler)System.Delegate.Combine(m_pPopupEvent, value);
            }
            remove
            {
                m_pPopupEvent = (System.EventHandler)System.Delegate.Remove(m_pPopupEvent, value);
            }
        }

        /// <summary>
        /// Raises Popup with the extension itself as sender. FirePopup instead passes a null sender
        /// and the caller's arguments.
        /// </summary>
        internal void MenuExtensionPopup()
        {
            if (this.m_pPopupEvent != null)
            {
                this.m_pPopupEvent(this, System.EventArgs.Empty);
            }
        }

        internal void FirePopup(System.EventArgs e)
        {
            if (this.m_pPopupEvent != null)
            {
                m_pPopupEvent(null, e);
            }
        }

        internal MenuItemCollection getMenuItems()
        {
            // Reads the field directly, so a subclass override of the virtual MenuItems property
            // does not change what this returns.
            return m_MenuItems;
        }

        internal void Register(Teigha.Runtime.RXClass   runtimeClass)
        {
            throw new System.NotSupportedException();
        }

        internal void Register()
        {
            throw new System.NotSupportedException();
        }

        internal void Unregister(Teigha.Runtime.RXClass   runtimeClass)
        {
            throw new System.NotSupportedException();
        }

        internal void Unregister()
        {
            throw new System.NotSupportedException();
        }
    }
}

namespace Teigha.ApplicationServices.Core
{
    /// <summary>
    /// Represents the application base class.
    /// </summary>
    public partial class Application
    {
        /// <summary>
        /// Each application event below keeps its handlers in a private static delegate field. The
        /// event's add and remove accessors change that field, and a matching internal raise_
        /// method invokes it. The field is null while nothing is subscribed, which is why every
        /// raise_ method checks it first. Being static, a subscription lasts for the whole process
        /// until it is removed.
        /// </summary>
        private static BeginQuitEventHandler m_pBeginQuit;

        /// <summary>
        /// Calls handlers synchronously on the caller's thread in subscription order. An exception
        /// from one handler stops the remaining ones and propagates to the caller.
        /// </summary>
        internal static void raise_BeginQuit(System.Object sender, BeginQuitEventArgs e)
        {
            if (m_pBeginQuit != null)
            {
                m_pBeginQuit(sender, e);
            }
        }

        private static System.EventHandler m_pEnterModal;

        internal static void raise_EnterModal(System.Object sender, System.EventArgs e)
        {
            if (m_pEnterModal != null)
            {
                m_pEnterModal(sender, e);
            }
        }

        private static System.EventHandler m_pIdle;

        internal static void raise_Idle(System.Object sender, System.EventArgs e)
        {
            if (m_pIdle != null)
            {
                m_pIdle(sender, e);
            }
        }
 
        private static System.EventHandler m_pLeaveModal;

        internal static void raise_LeaveModal(System.Object sender, System.EventArgs e)
        {
            if (m_pLeaveModal != null)
            {
                m_pLeaveModal(sender, e);
            }
        }

        private static System.EventHandler m_pQuitAborted;

        internal static void raise_QuitAborted(System.Object sender, System.EventArgs e)
        {
            if (m_pQuitAborted != null)
            {
                m_pQuitAborted(sender, e);
            }
        }

        private static System.EventHandler m_pQuitWillStart;

        internal static void raise_QuitWillStart(System.Object sender, System.EventArgs e)
        {
            if (m_pQuitWillStart != null)
            {
                m_pQuitWillStart(sender, e);
            }
        }

        private static BeginDoubleClickEventHandler m_pBeginDoubleClick;

        internal static void raise_BeginDoubleClick(System.Object sender, BeginDoubleClickEventArgs e)
        {
            if (m_pBeginDoubleClick != null)
            {
                m_pBeginDoubleClick(sender, e);
            }
        }

        private static PreTranslateMessageEventHandler m_pPreTranslateMessage;

        internal static void raise_PreTranslateMessage(System.Object sender, PreTranslateMessageEventArgs e)
        {
            if (m_pPreTranslateMessage != null)
            {
                m_pPreTranslateMessage(sender, e);
            }
        }

        private static SystemVariableChangedEventHandler m_pSystemVariableChanged;

        internal static void raise_SystemVariableChanged(System.Object sender, SystemVariableChangedEventArgs e)
        {
            if (m_pSystemVariableChanged != null)
            {
                m_pSystemVariableChanged(sender, e);
            }
        }

        private static SystemVariableChangingEventHandler m_pSystemVariableChanging;

        internal static void raise_SystemVariableChanging(System.Object sender, SystemVariableChangingEventArgs e)
        {
            if (m_pSystemVariableChanging != null)
            {
                m_pSystemVariableChanging(sender, e);
            }
        }

        internal static Dictionary<Teigha.Runtime.RXClass,ArrayList> m_classMenuExts;

        internal static unsafe OdUnmgdApplicationReactor * m_EditorReactor;

        internal static DocumentCollection m_DocCollection;

        internal static void InitClass()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        static public bool IsFileLocked(string pathname)
        {
            return false;
        }
        
        static unsafe public void Quit()
        {
            // SendMessageW returns only after the main frame window has processed the message.
            HWND__* acadWnd = Module1.glw(GetMainFrame());
            Module1.SendMessageW(acadWnd, 0x10, 0, 0);
        }

        unsafe static public void ShowAlertDialog(string message)
        {
            HWND__* hWnd = Module1.glw(GetMainFrame());
            // Blocks until dismissed. The box is owned by the main frame, shows an error icon and
            // a single OK button, and uses message as both its text and its caption.
            System.Windows.Forms.MessageBox.Show(new Teigha.Windows.Win32WindowImpl(hWnd), message, message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        static public DocumentCollection DocumentManager
        {
            // Created on the first read and reused afterwards, so every caller shares one
            // collection.
            get
            {
                if (m_DocCollection == null)
                {
                    m_DocCollection = new DocumentCollection();
                }
                return m_DocCollection;
            }
        }

        unsafe static public Teigha.Windows.Window MainWindow
        {
            get
            {
                // Builds a new non-finalizable wrapper on every read, so two reads return distinct
                // objects for the same frame.
                return new Teigha.Windows.NonFinalizableWindow(GetMainFrame());
            }
        }

        static public event BeginQuitEventHandler BeginQuit
        {
            add { m_pBeginQuit = (BeginQuitEventHandler)Delegate.Combine(m_pBeginQuit, value); }
            remove { m_pBeginQuit = (BeginQuitEventHandler)Delegate.Remove(m_pBeginQuit, value); }
        }

        static public event System.EventHandler EnterModal
        {
            add { m_pEnterModal = (System.EventHandler)Delegate.Combine(m_pEnterModal, value); }
            remove { m_pEnterModal = (System.EventHandler)Delegate.Remove(m_pEnterModal, value); }
        }

        static public event System.EventHandler Idle
        {
            add { m_pIdle = (System.EventHandler)Delegate.Combine(m_pIdle, value); }
            remove { m_pIdle = (System.EventHandler)Delegate.Remove(m_pIdle, value); }
        }

        static public event System.EventHandler LeaveModal
        {
            add { m_pLeaveModal = (System.EventHandler)Delegate.Combine(m_pLeaveModal, value); }
            remove { m_pLeaveModal = (System.EventHandler)Delegate.Remove(m_pLeaveModal, value); }
        }

        static public event System.EventHandler QuitAborted
        {
            add { m_pQuitAborted = (System.EventHandler)Delegate.Combine(m_pQuitAborted, value); }
            remove { m_pQuitAborted = (System.EventHandler)Delegate.Remove(m_pQuitAborted, value); }
        }

        static public event System.EventHandler QuitWillStart
        {
            add { m_pQuitWillStart = (System.EventHandler)Delegate.Combine(m_pQuitWillStart, value); }
            remove { m_pQuitWillStart = (System.EventHandler)Delegate.Remove(m_pQuitWillStart, value); }
        }

        static public event SystemVariableChangedEventHandler SystemVariableChanged
        {
            add { m_pSystemVariableChanged = (SystemVariableChangedEventHandler)Delegate.Combine(m_pSystemVariableChanged, value); }
            remove { m_pSystemVariableChanged = (SystemVariableChangedEventHandler)Delegate.Remove(m_pSystemVariableChanged, value); }
        }

        static public event SystemVariableChangingEventHandler SystemVariableChanging
        {
            add { m_pSystemVariableChanging = (SystemVariableChangingEventHandler)Delegate.Combine(m_pSystemVariableChanging, value); }
            remove { m_pSystemVariableChanging = (SystemVariableChangingEventHandler)Delegate.Remove(m_pSystemVariableChanging, value); }
        }

        static public event BeginDoubleClickEventHandler BeginDoubleClick
        {
            add { m_pBeginDoubleClick = (BeginDoubleClickEventHandler)Delegate.Combine(m_pBeginDoubleClick, value); }
            remove { m_pBeginDoubleClick = (BeginDoubleClickEventHandler)Delegate.Remove(m_pBeginDoubleClick, value); }
        }

        static public Nullable<bool> ShowModalWindow(System.Windows.Window owner, System.Windows.Window formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            // Resolves the WPF owner to its native handle, which is zero if that window has no
            // handle yet. In that case the nint overload falls back to the main frame.
            var ownerHelper = new System.Windows.Interop.WindowInteropHelper(owner);
            return ShowModalWindow(ownerHelper.Handle, formToShow, true);
        }

        static public Nullable<bool> ShowModalWindow(System.Windows.Window owner, System.Windows.Window formToShow)
        {
            var ownerHelper = new System.Windows.Interop.WindowInteropHelper(owner);
            return ShowModalWindow(ownerHelper.Handle, formToShow, true);
        }

        static public Nullable<bool> ShowModalWindow(System.Windows.Window formToShow)
        {
            // A zero handle makes the nint overload use the main frame as owner.
            return ShowModalWindow(new IntPtr(), formToShow, true);
        }

        [System.Security.SecurityCritical()]
        static unsafe public Nullable<bool> ShowModalWindow(nint owner, System.Windows.Window formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            IntPtr ownerHwnd = owner;

            if (null == ownerHwnd.ToPointer())
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                ownerHwnd = new System.IntPtr(acadWnd);
            }

            var wndHelper = new System.Windows.Interop.WindowInteropHelper(formToShow);
            wndHelper.Owner = ownerHwnd;
            return formToShow.ShowDialog();
        }

        static public Nullable<bool> ShowModalWindow(nint owner, System.Windows.Window formToShow)
        {
            // Names the derived class but binds to the three-argument nint overload above, passing
            // true for the flag.
            return Teigha.ApplicationServices.Application.ShowModalWindow(owner, formToShow, true);
        }

        static public void ShowModelessWindow(System.Windows.Window owner, System.Windows.Window formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            var ownerHelper = new System.Windows.Interop.WindowInteropHelper(owner);
            ShowModelessWindow(ownerHelper.Handle, formToShow, true);
        }

        static public void ShowModelessWindow(System.Windows.Window owner, System.Windows.Window formToShow)
        {
            var ownerHelper = new System.Windows.Interop.WindowInteropHelper(owner);
            ShowModelessWindow(ownerHelper.Handle, formToShow, true);
        }

        static public void ShowModelessWindow(System.Windows.Window formToShow)
        {
            ShowModelessWindow(new IntPtr(), formToShow, true);
        }

        /// <summary>
        /// Same owner resolution as the modal version, but Show returns at once and the window
        /// stays open independently of this call.
        /// </summary>
        static unsafe public void ShowModelessWindow(nint owner, System.Windows.Window formToShow, [MarshalAs(UnmanagedType.U1)] bool persistSizeAndPosition)
        {
            IntPtr ownerHwnd = owner;

            if (null == ownerHwnd.ToPointer())
            {
                HWND__* acadWnd = Module1.glw(GetMainFrame());
                ownerHwnd = new System.IntPtr(acadWnd);

            }

            var wndHelper = new System.Windows.Interop.WindowInteropHelper(formToShow);
            wndHelper.Owner = ownerHwnd;
            formToShow.Show();
        }

        static public void ShowModelessWindow(nint owner, System.Windows.Window formToShow)
        {
            // Binds to the three-argument nint modeless overload above, passing true for the flag.
            Teigha.ApplicationServices.Application.ShowModelessWindow(owner, formToShow, true);
        }
    }
}
