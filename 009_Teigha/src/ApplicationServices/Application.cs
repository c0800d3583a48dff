using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Security.Permissions;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices;
using System.Windows;
using Teigha.EditorInput;
using Teigha.Windows;

namespace Teigha.ApplicationServices
{
  /// <summary>
  /// Exposes and controls static application events.
  /// </summary>
  public sealed partial class Application
  {
    /// <summary>
    /// The Windows close message, which Quit sends to the main frame.
    /// </summary>
    private const uint WM_CLOSE = 0x0010;

    /// <summary>
    /// An explicit static constructor stops the type being marked beforefieldinit, so static field
    /// initializers run on first access to the class.
    /// </summary>
    static Application()
    {
    }

    /// <summary>
    /// Has no body. Calling it only makes the runtime run the static constructor.
    /// </summary>
    internal static void InitClass() { }

    /// <summary>
    /// Starts null, so code that adds menu extensions must create the dictionary first.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<Teigha.Runtime.RXClass, System.Collections.ArrayList> m_classMenuExts = null;

    /// <summary>
    /// Shows a modal form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    /// <param name="owner">Form owner</param>
    /// <returns>A form dialog result</returns>
    public static unsafe System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow, [MarshalAsAttribute(UnmanagedType.I1)] bool persistSizeAndPosition)
    {
      System.Windows.Forms.IWin32Window owneridtm = owner;

      // A null owner makes the main frame the owner, so the dialog stays above it and blocks input
      // to it until closed.
      if (owner == null)
      owneridtm = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      return formToShow.ShowDialog(owneridtm);
    }

    /// <summary>
    /// Shows a modal form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    /// <param name="owner">Form owner</param>
    /// <returns>A form dialog result</returns>
    public static unsafe System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow)
    {
      System.Windows.Forms.IWin32Window owneridtm = owner;

      if (owner == null)
      owneridtm = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      return formToShow.ShowDialog(owneridtm);
    }

    /// <summary>
    /// Shows a modal form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    /// <returns>A form dialog result</returns>
    public static unsafe System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow)
    {
      System.Windows.Forms.IWin32Window owner = null;

      if (owner == null)
      owner = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      // This overload always uses the main frame as owner.
      return formToShow.ShowDialog(owner);
    }

    /// <summary>
    /// Shows a modeless form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    /// <param name="owner">Form owner</param>
    public static unsafe void ShowModelessDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow, [MarshalAsAttribute(UnmanagedType.I1)] bool persistSizeAndPosition)
    {
      System.Windows.Forms.IWin32Window owneridtm = owner;

      // With a null owner the main frame owns the form, so it stays above the main frame and is
      // minimized and closed along with it.
      if (owner == null)
      owneridtm = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      // Show returns at once. The form remains open after this method exits.
      formToShow.Show(owneridtm);
    }

    /// <summary>
    /// Shows a modeless form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    /// <param name="owner">Form owner</param>
    public static unsafe void ShowModelessDialog(System.Windows.Forms.IWin32Window owner, System.Windows.Forms.Form formToShow)
    {
      System.Windows.Forms.IWin32Window owneridtm = owner;

      if (owner == null)
      owneridtm = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      formToShow.Show(owneridtm);
    }

    /// <summary>
    /// Shows a modeless form (dialog).
    /// </summary>
    /// <param name="formToShow">Form to be shown</param>
    public static unsafe void ShowModelessDialog(System.Windows.Forms.Form formToShow)
    {
      System.Windows.Forms.IWin32Window owner = null;

      if (owner == null)
      owner = new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame()));

      formToShow.Show(owner);
    }

    /// <summary>
    /// Show modal alert dialog.
    /// </summary>
    /// <param name="message">Dialog message text</param>
    public static unsafe void ShowAlertDialog(string message)
    {
      // The message is used for both text and caption. Hand shows the error icon.
      System.Windows.Forms.MessageBox.Show(new Win32WindowImpl(NativeMethods.GetWindowHandle(GetMainFrame())), message, message, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Checks whether the file with the specified path name is locked by any application.
    /// </summary>
    /// <param name="pathname">File name to check.</param>
    /// <returns>A boolean value indicating whether the file is locked or not</returns>
    [return:MarshalAsAttribute(UnmanagedType.I1)]
    public static bool IsFileLocked(string pathname)
    {
      return false;
    }

    /// <summary>
    /// Exits the WinNT (Windows NT) application.
    /// </summary>
    public static unsafe void Quit()
    {
      // Sent, not posted, so this blocks until the main frame has handled WM_CLOSE, unlike
      // Window.Close, which posts.
      NativeMethods.SendMessageW(NativeMethods.GetWindowHandle(GetMainFrame()), WM_CLOSE, 0ul, 0L);
    }

    /// <summary>
    /// Each static event keeps its own delegate chain. A handler stays registered, and its target
    /// stays reachable, until it is removed.
    /// </summary>
    private static EventHandler m_pBeginQuit = null;
    private static EventHandler m_pEnterModal = null;
    private static EventHandler m_pIdle = null;
    private static EventHandler m_pLeaveModal = null;
    private static EventHandler m_pQuitAborted = null;
    private static EventHandler m_pQuitWillStart = null;
    private static PreTranslateMessageEventHandler m_pPreTranslateMessage = null;
    private static SystemVariableChangedEventHandler m_pSystemVariableChanged = null;
    private static SystemVariableChangingEventHandler m_pSystemVariableChanging = null;

    /// <summary>
    /// Occurs when a user attempts to close the application.
    /// </summary>
    public static event EventHandler BeginQuit
    {
      add
      {
        // Combine builds a new chain with value appended. A null value leaves the chain as it was,
        // and adding the same handler twice makes it run twice.
        m_pBeginQuit = (EventHandler)Delegate.Combine(m_pBeginQuit, value);
      }
      remove
      {
        // Remove drops the last occurrence of value. Removing a handler that was never added
        // changes nothing.
        m_pBeginQuit = (EventHandler)Delegate.Remove(m_pBeginQuit, value);
      }
    }

    /// <summary>
    /// SpecialName marks this as the event's raise accessor. The host calls it directly to fire the
    /// event.
    /// </summary>
    [SpecialName]
    internal static void raise_BeginQuit(object sender, System.EventArgs e)
    {
      // Handlers run in subscription order on the raising thread. An exception in one skips the
      // rest and reaches the caller.
      if (m_pBeginQuit != null)
        m_pBeginQuit(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when the application or document enters modal state.
    /// </summary>
    public static event EventHandler EnterModal
    {
      add
      {
        m_pEnterModal = (EventHandler)Delegate.Combine(m_pEnterModal, value);
      }
      remove
      {
        m_pEnterModal = (EventHandler)Delegate.Remove(m_pEnterModal, value);
      }
    }

    [SpecialName]
    internal static void raise_EnterModal(object sender, System.EventArgs e)
    {
      if (m_pEnterModal != null)
        m_pEnterModal(sender, e);
    }

    /// <summary>
    /// Occurs when the application detects that it's idle.
    /// </summary>
    public static event EventHandler Idle
    {
      add
      {
        m_pIdle = (EventHandler)Delegate.Combine(m_pIdle, value);
      }
      remove
      {
        m_pIdle = (EventHandler)Delegate.Remove(m_pIdle, value);
      }
    }

    [SpecialName]
    internal static void raise_Idle(object sender, System.EventArgs e)
    {
      if (m_pIdle != null)
        m_pIdle(sender, e);
    }

    /// <summary>
    /// Occurs when the application or document exits modal state.
    /// </summary>
    public static event EventHandler LeaveModal
    {
      add
      {
        m_pLeaveModal = (EventHandler)Delegate.Combine(m_pLeaveModal, value);
      }
      remove
      {
        m_pLeaveModal = (EventHandler)Delegate.Remove(m_pLeaveModal, value);
      }
    }

    [SpecialName]
    internal static void raise_LeaveModal(object sender, System.EventArgs e)
    {
      if (m_pLeaveModal != null)
        m_pLeaveModal(sender, e);
    }

    /// <summary>
    /// Occurs when a BeginQuit event has been fired, but something has interrupted 
    /// the quit process.
    /// </summary>
    public static event EventHandler QuitAborted
    {
      add
      {
        m_pQuitAborted = (EventHandler)Delegate.Combine(m_pQuitAborted, value);
      }
      remove
      {
        m_pQuitAborted = (EventHandler)Delegate.Remove(m_pQuitAborted, value);
      }
    }

    [SpecialName]
    internal static void raise_QuitAborted(object sender, System.EventArgs e)
    {
      if (m_pQuitAborted != null)
        m_pQuitAborted(sender, e);
    }

    /// <summary>
    /// Occurs when the application is in the process of closing.
    /// </summary>
    public static event EventHandler QuitWillStart
    {
      add
      {
        m_pQuitWillStart = (EventHandler)Delegate.Combine(m_pQuitWillStart, value);
      }
      remove
      {
        m_pQuitWillStart = (EventHandler)Delegate.Remove(m_pQuitWillStart, value);
      }
    }

    [SpecialName]
    internal static void raise_QuitWillStart(object sender, System.EventArgs e)
    {
      if (m_pQuitWillStart != null)
        m_pQuitWillStart(sender, e);
    }

    /// <summary>
    /// Occurs when the application peeks at its message queue.
    /// </summary>
    public static event PreTranslateMessageEventHandler PreTranslateMessage
    {
      add
      {
        m_pPreTranslateMessage = (PreTranslateMessageEventHandler)Delegate.Combine(m_pPreTranslateMessage, value);
      }
      remove
      {
        m_pPreTranslateMessage = (PreTranslateMessageEventHandler)Delegate.Remove(m_pPreTranslateMessage, value);
      }
    }

    [SpecialName]
    internal static void raise_PreTranslateMessage(object sender, PreTranslateMessageEventArgs e)
    {
      // All handlers share one arguments object, so a later handler sees Handled and Message as
      // left by earlier ones.
      if (m_pPreTranslateMessage != null)
        m_pPreTranslateMessage(sender, e);
    }

    /// <summary>
    /// Occurs when the value of a system variable has been changed.
    /// </summary>
    public static event SystemVariableChangedEventHandler SystemVariableChanged
    {
      add
      {
        m_pSystemVariableChanged = (SystemVariableChangedEventHandler)Delegate.Combine(m_pSystemVariableChanged, value);
      }
      remove
      {
        m_pSystemVariableChanged = (SystemVariableChangedEventHandler)Delegate.Remove(m_pSystemVariableChanged, value);
      }
    }

    [SpecialName]
    internal static void raise_SystemVariableChanged(object sender, SystemVariableChangedEventArgs e)
    {
      if (m_pSystemVariableChanged != null)
        m_pSystemVariableChanged(sender, e);
    }

    /// <summary>
    /// Occurs when the value of a system variable is about to be changed.
    /// </summary>
    public static event SystemVariableChangingEventHandler SystemVariableChanging
    {
      add
      {
        m_pSystemVariableChanging = (SystemVariableChangingEventHandler)Delegate.Combine(m_pSystemVariableChanging, value);
      }
      remove
      {
        m_pSystemVariableChanging = (SystemVariableChangingEventHandler)Delegate.Remove(m_pSystemVariableChanging, value);
      }
    }

    [SpecialName]
    internal static void raise_SystemVariableChanging(object sender, SystemVariableChangingEventArgs e)
    {
      // Raised before the change takes effect. Handlers get only the variable name.
      if (m_pSystemVariableChanging != null)
        m_pSystemVariableChanging(sender, e);
    }

    /// <summary>
    /// Gets the instance of the document manager for the application.
    /// </summary>
    /// <value>instance of the document manager</value>
    public static DocumentCollection DocumentManager
    {
      get
      {
        // Each read returns a new DocumentCollection, so two reads are never the same reference.
        return new DocumentCollection();
      }
    }

    /// <summary>
    /// Gets the main application window.
    /// </summary>
    /// <returns>application window</returns>
    public static unsafe Teigha.Windows.Window MainWindow
    {
      get
      {
        // A new wrapper is made on every read. Its finalizer is suppressed, so dropping it does
        // not close the main window.
        return new NonFinalizableWindow(GetMainFrame());
      }
    }
  }

  /// <summary>
  /// Represents a drawing document.
  /// </summary>
  public sealed partial class Document : Teigha.Runtime.DisposableWrapper
  {
    /// <summary>
    /// Created lazily by UserData, and null until that property is first read.
    /// </summary>
    private Hashtable m_userData;
    private DocumentBeginCloseEventHandler m_pBeginDocumentClose = null;
    private EventHandler m_pCloseAborted = null;
    private EventHandler m_pCloseWillStart = null;
    private CommandEventHandler m_pCommandCancelled = null;
    private CommandEventHandler m_pCommandEnded = null;
    private CommandEventHandler m_pCommandFailed = null;
    private CommandEventHandler m_pCommandWillStart = null;
    private EventHandler m_pImpliedSelectionChanged = null;
    private EventHandler m_pLispCancelled = null;
    private EventHandler m_pLispEnded = null;
    private LispWillStartEventHandler m_pLispWillStart = null;
    private UnknownCommandEventHandler m_pUnknownCommand = null;

    internal ArrayList m_CmdQueue;

    internal unsafe CFxDocument* GetImpObj()
    {
      return (CFxDocument*)UnmanagedObject.ToPointer();
    }

    /// <summary>
    /// Occurs when the application begins to close a document.
    /// </summary>
    public event DocumentBeginCloseEventHandler BeginDocumentClose
    {
      // Handlers live in this Document object, so only raises made through this same instance
      // reach them.
      add
      {
        m_pBeginDocumentClose = (DocumentBeginCloseEventHandler)Delegate.Combine(m_pBeginDocumentClose, value);
      }
      remove
      {
        m_pBeginDocumentClose = (DocumentBeginCloseEventHandler)Delegate.Remove(m_pBeginDocumentClose, value);
      }
    }

    [SpecialName]
    internal void raise_BeginDocumentClose(object sender, DocumentBeginCloseEventArgs e)
    {
      // Every handler gets the same arguments. One Veto from any handler stands even if later
      // handlers do nothing.
      if (m_pBeginDocumentClose != null)
        m_pBeginDocumentClose(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a document closing operation is halted.
    /// </summary>
    public event System.EventHandler CloseAborted
    {
      add
      {
        m_pCloseAborted = (System.EventHandler)Delegate.Combine(m_pCloseAborted, value);
      }
      remove
      {
        m_pCloseAborted = (System.EventHandler)Delegate.Remove(m_pCloseAborted, value);
      }
    }

    [SpecialName]
    internal void raise_CloseAborted(object sender, System.EventArgs e)
    {
      if (m_pCloseAborted != null)
        m_pCloseAborted(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a document is about to be closed.
    /// </summary>
    public event System.EventHandler CloseWillStart
    {
      add
      {
        m_pCloseWillStart = (System.EventHandler)Delegate.Combine(m_pCloseWillStart, value);
      }
      remove
      {
        m_pCloseWillStart = (System.EventHandler)Delegate.Remove(m_pCloseWillStart, value);
      }
    }

    [SpecialName]
    internal void raise_CloseWillStart(object sender, System.EventArgs e)
    {
      if (m_pCloseWillStart != null)
        m_pCloseWillStart(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when the current command is cancelled.
    /// </summary>
    public event CommandEventHandler CommandCancelled
    {
      add
      {
        m_pCommandCancelled = (CommandEventHandler)Delegate.Combine(m_pCommandCancelled, value);
      }
      remove
      {
        m_pCommandCancelled = (CommandEventHandler)Delegate.Remove(m_pCommandCancelled, value);
      }
    }

    [SpecialName]
    internal void raise_CommandCancelled(object sender, CommandEventArgs e)
    {
      if (m_pCommandCancelled != null)
        m_pCommandCancelled(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a command has completed.
    /// </summary>
    public event CommandEventHandler CommandEnded
    {
      add
      {
        m_pCommandEnded = (CommandEventHandler)Delegate.Combine(m_pCommandEnded, value);
      }
      remove
      {
        m_pCommandEnded = (CommandEventHandler)Delegate.Remove(m_pCommandEnded, value);
      }
    }

    [SpecialName]
    internal void raise_CommandEnded(object sender, CommandEventArgs e)
    {
      if (m_pCommandEnded != null)
        m_pCommandEnded(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when the current command has failed.
    /// </summary>
    public event CommandEventHandler CommandFailed
    {
      add
      {
        m_pCommandFailed = (CommandEventHandler)Delegate.Combine(m_pCommandFailed, value);
      }
      remove
      {
        m_pCommandFailed = (CommandEventHandler)Delegate.Remove(m_pCommandFailed, value);
      }
    }

    [SpecialName]
    internal void raise_CommandFailed(object sender, CommandEventArgs e)
    {
      if (m_pCommandFailed != null)
        m_pCommandFailed(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a command is about to start.
    /// </summary>
    public event CommandEventHandler CommandWillStart
    {
      add
      {
        m_pCommandWillStart = (CommandEventHandler)Delegate.Combine(m_pCommandWillStart, value);
      }
      remove
      {
        m_pCommandWillStart = (CommandEventHandler)Delegate.Remove(m_pCommandWillStart, value);
      }
    }

    [SpecialName]
    internal void raise_CommandWillStart(object sender, CommandEventArgs e)
    {
      // All handlers share one CommandEventArgs. GlobalCommandName is null when the arguments were
      // built with the parameterless constructor.
      if (m_pCommandWillStart != null)
        m_pCommandWillStart(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when the implied selection state was changed.
    /// </summary>
    public event System.EventHandler ImpliedSelectionChanged
    {
      add
      {
        m_pImpliedSelectionChanged = (System.EventHandler)Delegate.Combine(m_pImpliedSelectionChanged, value);
      }
      remove
      {
        m_pImpliedSelectionChanged = (System.EventHandler)Delegate.Remove(m_pImpliedSelectionChanged, value);
      }
    }

    [SpecialName]
    internal void raise_ImpliedSelectionChanged(object sender, System.EventArgs e)
    {
      if (m_pImpliedSelectionChanged != null)
        m_pImpliedSelectionChanged(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a LISP function is halted.
    /// </summary>
    public event System.EventHandler LispCancelled
    {
      add
      {
        m_pLispCancelled = (System.EventHandler)Delegate.Combine(m_pLispCancelled, value);
      }
      remove
      {
        m_pLispCancelled = (System.EventHandler)Delegate.Remove(m_pLispCancelled, value);
      }
    }

    [SpecialName]
    internal void raise_LispCancelled(object sender, System.EventArgs e)
    {
      if (m_pLispCancelled != null)
        m_pLispCancelled(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a LISP expression has been evaluated successfully.
    /// </summary>
    public event System.EventHandler LispEnded
    {
      add
      {
        m_pLispEnded = (System.EventHandler)Delegate.Combine(m_pLispEnded, value);
      }
      remove
      {
        m_pLispEnded = (System.EventHandler)Delegate.Remove(m_pLispEnded, value);
      }
    }

    [SpecialName]
    internal void raise_LispEnded(object sender, System.EventArgs e)
    {
      if (m_pLispEnded != null)
        m_pLispEnded(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when a LISP function is about to be evaluated.
    /// </summary>
    public event LispWillStartEventHandler LispWillStart
    {
      add
      {
        m_pLispWillStart = (LispWillStartEventHandler)Delegate.Combine(m_pLispWillStart, value);
      }
      remove
      {
        m_pLispWillStart = (LispWillStartEventHandler)Delegate.Remove(m_pLispWillStart, value);
      }
    }

    [SpecialName]
    internal void raise_LispWillStart(object sender, LispWillStartEventArgs e)
    {
      if (m_pLispWillStart != null)
        m_pLispWillStart(sender, e);
      ;
    }

    /// <summary>
    /// Occurs when an unknown command is executed.
    /// </summary>
    public event UnknownCommandEventHandler UnknownCommand
    {
      add
      {
        m_pUnknownCommand = (UnknownCommandEventHandler)Delegate.Combine(m_pUnknownCommand, value);
      }
      remove
      {
        m_pUnknownCommand = (UnknownCommandEventHandler)Delegate.Remove(m_pUnknownCommand, value);
      }
    }

    [SpecialName]
    internal void raise_UnknownCommand(object sender, UnknownCommandEventArgs e)
    {
      // Handlers share one UnknownCommandEventArgs, whose name is passed through unchecked.
      if (m_pUnknownCommand != null)
        m_pUnknownCommand(sender, e);
      ;
    }

    public void CloseAndDiscard()
    {
      // True selects discarding, so no file name is needed.
      CloseInternal(true, null);
    }

    public void CloseAndSave(string fileName)
    {
      // False selects saving. The name goes to CloseInternal as given, without checks here.
      CloseInternal(false, fileName);
    }
    /// <summary>
    /// Gets the instance of the editor object associated with the document.
    /// </summary>
    public Editor Editor
    {
      // A new Editor bound to this document is made on each read.
      get { return new Editor(this); }
    }

    /// <summary>
    /// Gets a DocumentLock object that you can use to make the document active 
    /// and lock it for your exclusive use.
    /// </summary>
    public DocumentLock LockDocument()
    {
      // Each call returns a new DocumentLock for this document, which the caller owns.
      return new DocumentLock(this);
    }

    public bool IsReadOnly
    {
      // I1 marshals the result as a one-byte bool for native callers.
      [return: MarshalAs(UnmanagedType.I1)]
      get { return false; }
    }

    /// <summary>
    /// Gets the transaction manager for the document.
    /// </summary>
    /// <value>transaction manager</value>
    public TransactionManager TransactionManager
    {
      // A new wrapper over the database's native transaction manager is built on each read, so two
      // reads are distinct objects.
      get { return new TransactionManager(Database.TransactionManager.UnmanagedObject, true); }
    }

    /// <summary>
    /// Gets a HashTable object in which you can store temporary user-defined 
    /// data about this document.
    /// </summary>
    /// <value>hash table for user data</value>
    public Hashtable UserData
    {
      get
      {
        // Created on first read and kept for the life of this Document object, so stored data is
        // tied to this wrapper instance.
        if (null == m_userData)
          m_userData = new Hashtable();

        return m_userData;
      }
    }
  }
}
