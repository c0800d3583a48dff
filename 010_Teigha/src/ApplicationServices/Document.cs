/*
 * Managed wrapper around a native CFxDocument that exposes per-document services and seventeen
 * events. Some property getters build their object once and cache it (Editor, UserData), while
 * others create a fresh wrapper on every read (GraphicsManager, TransactionManager). Each event's
 * add accessor registers the document in the static m_pEventDocs table before combining the
 * handler. Each remove accessor detaches the handler and then lowers that count, so the document
 * stays referenced from a static field while its count is above zero. The internal raise_ methods
 * invoke the stored handlers, and the lock state is only a managed bool toggled by SetLocked.
 */
namespace Teigha.ApplicationServices
{
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsSystem;
using Teigha.PlottingServices;
using Teigha.EditorInput;
using System;
using System.Runtime.InteropServices;
using System.Collections;

public sealed partial class Document : DisposableWrapper
{
  /// <summary>
  /// Subscription counts keyed by document: there is one entry per document whose add calls
  /// outnumber its remove calls across all its events, holding that difference. It starts null and
  /// is created on the first AddEventReference call; because it is static, it keeps each listed
  /// Document reachable until its count returns to zero.
  /// </summary>
  internal static System.Collections.Generic.Dictionary<Document, int> m_pEventDocs = null;

  /// <summary>
  /// Stays null until UserData is first read.
  /// </summary>
  private Hashtable m_userData;
      
  /// <summary>
  /// Backing delegates for the events below, one per event; null means no subscribers, and each
  /// raise_ method checks for that before invoking.
  /// </summary>
  private DocumentBeginCloseEventHandler m_pBeginDocumentClose = null;
  private DrawingOpenEventHandler m_pBeginDwgOpen = null;
  private DrawingOpenEventHandler m_pEndDwgOpen = null;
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
  private LayoutSwitchedEventHandler m_pLayoutSwitched = null;
  private LayoutSwitchingEventHandler m_pLayoutSwitching = null;
  private EventHandler m_pViewChanged = null;
      
  /// <summary>
  /// Reinterprets the wrapper's UnmanagedObject handle as a CFxDocument pointer.
  /// </summary>
  internal unsafe CFxDocument* GetImpObj()
  {
    return (CFxDocument*)base.UnmanagedObject.ToPointer();
  }
  public static Document Create(System.IntPtr unmanagedPointer)
  {
    return null;
  }
  /// <summary>
  /// Maps a native document pointer to its managed Document by asking the collection returned by
  /// DocumentCollection.Get() for the wrapper.
  /// </summary>
  internal unsafe static Document Create(CFxDocument* pDoc)
  {
    return DocumentCollection.Get().GetDocumentWrapper(pDoc);
  }
  /// <summary>
  /// Sets whether this Document is locked.
  /// </summary>
  /// <param name="bLocked"> bool.</param>
  internal void SetLocked([MarshalAs(UnmanagedType.U1)] bool bLocked)
  {
    // Only the managed m_bLocked flag changes; no native lock is taken or released here.
    m_bLocked = bLocked;
  }
  /// <summary>
  /// Determines whether or not the Document is locked.
  /// </summary>
  /// <returns> bool value(True if Document is locked, except otherwise).</returns>
  [return: MarshalAs(UnmanagedType.U1)] 
  internal bool IsLocked()
  { 
    return m_bLocked; 
  }
  public DocumentLockMode LockMode([MarshalAs(UnmanagedType.U1)] bool bLockMode)
  {
    return DocumentLockMode.None;
  }
  public DocumentLockMode LockMode()
  {
    return DocumentLockMode.None;
  }
  public void UpgradeDocOpen()
  {
  }
  public void DowngradeDocOpen(
        [MarshalAs(UnmanagedType.U1)] bool bPromptForSave)
  {
  }
  /// <summary>
  /// Both close paths share CloseInternal: here the first argument is true and no file name is
  /// passed, while CloseAndSave passes false with the target name.
  /// </summary>
  internal void CloseAndDiscard()
  {
    CloseInternal(true, null);
  }
  internal void CloseAndSave(String fileName)
  {
    CloseInternal(false, fileName);      
  }
  public Teigha.EditorInput.Editor Editor
  {
      get
      {
            // Built once on first access and cached in m_editor, so every later read returns the
            // same Editor bound to this document.
            if (m_editor == null)
                m_editor = new Teigha.EditorInput.Editor(this);
            return m_editor;
      }
  }
  public unsafe Teigha.GraphicsSystem.Manager GraphicsManager
  {
    get
    {
      // Every read constructs a new Manager over this document's native pointer, so callers get a
      // separate wrapper each time.
      return new Teigha.GraphicsSystem.Manager(new System.IntPtr(GetImpObj()), true);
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
  public Teigha.ApplicationServices.TransactionManager TransactionManager
  {
    get
    {
      // Every read wraps the unmanaged object of Database.TransactionManager in a new
      // ApplicationServices.TransactionManager with bAutoDelete set to true, so two reads give two
      // distinct wrappers over one native manager.
      return new Teigha.ApplicationServices.TransactionManager(Database.TransactionManager.UnmanagedObject, true);
    }
  }
  public Hashtable UserData
  {
    get
    {
      // A document whose UserData is never read never allocates a Hashtable; once created, later
      // reads return the same table.
      if (null == m_userData)
        m_userData = new Hashtable();
      return m_userData;
    }
  }
#region event stuff
  /// <summary>
  /// All seventeen events follow this pattern: add raises the document's count in m_pEventDocs and
  /// then combines the handler into the private delegate, while remove strips the handler and then
  /// lowers the count.
  /// </summary>
  public event Teigha.ApplicationServices.DocumentBeginCloseEventHandler BeginDocumentClose
  {
    add
    {
        // The count is raised before the handler is stored, so the document is already registered
        // in m_pEventDocs by the time the handler can be invoked.
        AddEventReference(this);
        m_pBeginDocumentClose = (DocumentBeginCloseEventHandler)System.Delegate.Combine(m_pBeginDocumentClose, value);
    }
    remove
    {
        // Delegate.Remove takes out the last matching occurrence of the handler; if the same
        // handler was added twice, one remove leaves the other in place, and the count drops by
        // one to match.
        m_pBeginDocumentClose = (DocumentBeginCloseEventHandler)System.Delegate.Remove(m_pBeginDocumentClose, value);
        RemoveEventReference(this);
    }
  }
  /// <summary>
  /// Runs every attached handler synchronously in subscription order and does nothing when none are
  /// attached; an exception from one handler propagates and skips the handlers after it.
  /// </summary>
  internal void raise_BeginDocumentClose(object sender, Teigha.ApplicationServices.DocumentBeginCloseEventArgs e)
  {
      if (m_pBeginDocumentClose != null)
      {
          m_pBeginDocumentClose(sender, e);
      }
  }

  /// <summary>
  /// BeginDwgOpen and EndDwgOpen share the DrawingOpenEventHandler type but keep separate delegate
  /// fields, so a handler added to one is never raised by the other.
  /// </summary>
  public event DrawingOpenEventHandler BeginDwgOpen
  {
    add
    {
        AddEventReference(this);
        m_pBeginDwgOpen = (DrawingOpenEventHandler)System.Delegate.Combine(m_pBeginDwgOpen, value);
    }
    remove
    {
        m_pBeginDwgOpen = (DrawingOpenEventHandler)System.Delegate.Remove(m_pBeginDwgOpen, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_BeginDwgOpen(object sender, DrawingOpenEventArgs e)
  {
      if (m_pBeginDwgOpen != null)
      {
          m_pBeginDwgOpen(sender, e);
      }
  }

  public event DrawingOpenEventHandler EndDwgOpen
  {
    add
    {
        AddEventReference(this);
        m_pEndDwgOpen = (DrawingOpenEventHandler)System.Delegate.Combine(m_pEndDwgOpen, value);
    }
    remove
    {
        m_pEndDwgOpen = (DrawingOpenEventHandler)System.Delegate.Remove(m_pEndDwgOpen, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_EndDwgOpen(object sender, DrawingOpenEventArgs e)
  {
      if (m_pEndDwgOpen != null)
      {
          m_pEndDwgOpen(sender, e);
      }
  }

  public event EventHandler CloseAborted
  {
    add
    {
        AddEventReference(this);
        m_pCloseAborted = (EventHandler)System.Delegate.Combine(m_pCloseAborted, value);
    }
    remove
    {
        m_pCloseAborted = (EventHandler)System.Delegate.Remove(m_pCloseAborted, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CloseAborted(object sender, EventArgs e)
  {
      if (m_pCloseAborted != null)
      {
          m_pCloseAborted(sender, e);
      }
  }

  public event EventHandler CloseWillStart
  {
    add
    {
        AddEventReference(this);
        m_pCloseWillStart = (EventHandler)System.Delegate.Combine(m_pCloseWillStart, value);
    }
    remove
    {
        m_pCloseWillStart = (EventHandler)System.Delegate.Remove(m_pCloseWillStart, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CloseWillStart(object sender, EventArgs e)
  {
      if (m_pCloseWillStart != null)
      {
          m_pCloseWillStart(sender, e);
      }
  }

  /// <summary>
  /// The four command events share CommandEventHandler, but each has its own backing list; a
  /// handler attached to all four adds four to the document's count and needs four removes to bring
  /// it back.
  /// </summary>
  public event CommandEventHandler CommandCancelled
  {
    add
    {
        AddEventReference(this);
        m_pCommandCancelled = (CommandEventHandler)System.Delegate.Combine(m_pCommandCancelled, value);
    }
    remove
    {
        m_pCommandCancelled = (CommandEventHandler)System.Delegate.Remove(m_pCommandCancelled, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CommandCancelled(object sender, CommandEventArgs e)
  {
      if (m_pCommandCancelled != null)
      {
          m_pCommandCancelled(sender, e);
      }
  }

  public event CommandEventHandler CommandEnded
  {
    add
    {
        AddEventReference(this);
        m_pCommandEnded = (CommandEventHandler)System.Delegate.Combine(m_pCommandEnded, value);
    }
    remove
    {
        m_pCommandEnded = (CommandEventHandler)System.Delegate.Remove(m_pCommandEnded, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CommandEnded(object sender, CommandEventArgs e)
  {
      if (m_pCommandEnded != null)
      {
          m_pCommandEnded(sender, e);
      }
  }

  public event CommandEventHandler CommandFailed
  {
    add
    {
        AddEventReference(this);
        m_pCommandFailed = (CommandEventHandler)System.Delegate.Combine(m_pCommandFailed, value);
    }
    remove
    {
        m_pCommandFailed = (CommandEventHandler)System.Delegate.Remove(m_pCommandFailed, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CommandFailed(object sender, CommandEventArgs e)
  {
      if (m_pCommandFailed != null)
      {
          m_pCommandFailed(sender, e);
      }
  }

  public event CommandEventHandler CommandWillStart
  {
    add
    {
        AddEventReference(this);
        m_pCommandWillStart = (CommandEventHandler)System.Delegate.Combine(m_pCommandWillStart, value);
    }
    remove
    {
        m_pCommandWillStart = (CommandEventHandler)System.Delegate.Remove(m_pCommandWillStart, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_CommandWillStart(object sender, CommandEventArgs e)
  {
      if (m_pCommandWillStart != null)
      {
          m_pCommandWillStart(sender, e);
      }
  }

  public event EventHandler	ImpliedSelectionChanged
  {
    add
    {
        AddEventReference(this);
        m_pImpliedSelectionChanged = (EventHandler)System.Delegate.Combine(m_pImpliedSelectionChanged, value);
    }
    remove
    {
        m_pImpliedSelectionChanged = (EventHandler)System.Delegate.Remove(m_pImpliedSelectionChanged, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_ImpliedSelectionChanged(object sender, EventArgs e)
  {
      if (m_pImpliedSelectionChanged != null)
      {
          m_pImpliedSelectionChanged(sender, e);
      }
  }

  public event EventHandler LispCancelled
  {
    add
    {
        AddEventReference(this);
        m_pLispCancelled = (EventHandler)System.Delegate.Combine(m_pLispCancelled, value);
    }
    remove
    {
        m_pLispCancelled = (EventHandler)System.Delegate.Remove(m_pLispCancelled, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_LispCancelled(object sender, EventArgs e)
  {
      if (m_pLispCancelled != null)
      {
          m_pLispCancelled(sender, e);
      }
  }

  public event EventHandler LispEnded
  {
    add
    {
        AddEventReference(this);
        m_pLispEnded = (EventHandler)System.Delegate.Combine(m_pLispEnded, value);
    }
    remove
    {
        m_pLispEnded = (EventHandler)System.Delegate.Remove(m_pLispEnded, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_LispEnded(object sender, EventArgs e)
  {
      if (m_pLispEnded != null)
      {
          m_pLispEnded(sender, e);
      }
  }

  /// <summary>
  /// LispWillStart carries LispWillStartEventArgs, while LispCancelled and LispEnded use plain
  /// EventArgs.
  /// </summary>
  public event LispWillStartEventHandler LispWillStart
  {
    add
    {
        AddEventReference(this);
        m_pLispWillStart = (LispWillStartEventHandler)System.Delegate.Combine(m_pLispWillStart, value);
    }
    remove
    {
        m_pLispWillStart = (LispWillStartEventHandler)System.Delegate.Remove(m_pLispWillStart, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_LispWillStart(object sender, LispWillStartEventArgs e)
  {
      if (m_pLispWillStart != null)
      {
          m_pLispWillStart(sender, e);
      }
  }

  public event UnknownCommandEventHandler UnknownCommand
  {
    add
    {
        AddEventReference(this);
        m_pUnknownCommand = (UnknownCommandEventHandler)System.Delegate.Combine(m_pUnknownCommand, value);
    }
    remove
    {
        m_pUnknownCommand = (UnknownCommandEventHandler)System.Delegate.Remove(m_pUnknownCommand, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_UnknownCommand(object sender, UnknownCommandEventArgs e)
  {
      if (m_pUnknownCommand != null)
      {
          m_pUnknownCommand(sender, e);
      }
  }

  public event LayoutSwitchingEventHandler LayoutSwitching
  {
    add
    {
        AddEventReference(this);
        m_pLayoutSwitching = (LayoutSwitchingEventHandler)System.Delegate.Combine(m_pLayoutSwitching, value);
    }
    remove
    {
        m_pLayoutSwitching = (LayoutSwitchingEventHandler)System.Delegate.Remove(m_pLayoutSwitching, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_LayoutSwitching(object sender, LayoutSwitchingEventArgs e)
  {
      if (m_pLayoutSwitching != null)
      {
          m_pLayoutSwitching(sender, e);
      }
  }

  public event LayoutSwitchedEventHandler LayoutSwitched
  {
    add
    {
        AddEventReference(this);
        m_pLayoutSwitched = (LayoutSwitchedEventHandler)System.Delegate.Combine(m_pLayoutSwitched, value);
    }
    remove
    {
        m_pLayoutSwitched = (LayoutSwitchedEventHandler)System.Delegate.Remove(m_pLayoutSwitched, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_LayoutSwitched(object sender, LayoutSwitchedEventArgs e)
  {
      if (m_pLayoutSwitched != null)
      {
          m_pLayoutSwitched(sender, e);
      }
  }

  public event EventHandler ViewChanged
  {
    add
    {
        AddEventReference(this);
        m_pViewChanged = (EventHandler)System.Delegate.Combine(m_pViewChanged, value);
    }
    remove
    {
        m_pViewChanged = (EventHandler)System.Delegate.Remove(m_pViewChanged, value);
        RemoveEventReference(this);
    }
  }
  internal void raise_ViewChanged(object sender, EventArgs e)
  {
      if (m_pViewChanged != null)
      {
          m_pViewChanged(sender, e);
      }
  }

#endregion

  /// <summary>
  /// Throws Lock violation exception.
  /// </summary>
  internal void LockViolationException()
  {
    // Signals the lock violation with a plain System.Exception whose Message is this text, so
    // callers can tell it apart only by catching Exception and checking the message.
    throw new System.Exception("eLockViolation"); 
  }

  /// <summary>
  /// Creates the table on first use and inserts the document with 0 if it is absent, then
  /// increments its count.
  /// </summary>
  protected static void AddEventReference(Document pDoc)
  {
    if (m_pEventDocs == null)
    {
        // MyCompare decides which Document keys count as the same entry.
        m_pEventDocs = new System.Collections.Generic.Dictionary<Document, int>(new MyCompare());
    }

    if (m_pEventDocs.ContainsKey(pDoc) == false)
    {
        m_pEventDocs.Add(pDoc, 0);
    }

    // Example: one handler on ViewChanged and two on CommandEnded take this document's count from
    // 1 to 3; removing all three brings it back to 0.
    int refCount = m_pEventDocs[pDoc];
    ++refCount;
    m_pEventDocs[pDoc] = refCount;
  }

  /// <summary>
  /// Lowers the document's count by one and drops its entry when the count reaches zero; a document
  /// with no entry is left untouched.
  /// </summary>
  protected static void RemoveEventReference(Document pDoc)
  {
    if (m_pEventDocs == null)
    {
        // With no table yet, an empty one is made here, so the lookup below finds nothing and no
        // count changes.
        m_pEventDocs = new System.Collections.Generic.Dictionary<Document, int>();
    }

    if (m_pEventDocs.ContainsKey(pDoc) == true)
    {
        int refCount = m_pEventDocs[pDoc];
        --refCount;
        m_pEventDocs[pDoc] = refCount;

        // Deleting the entry at zero leaves only documents with attached handlers in the table and
        // releases the static reference to this one; a count of 1 becomes 0 here and the entry
        // goes.
        if (m_pEventDocs[pDoc] == 0)
        {
            m_pEventDocs.Remove(pDoc);
        }
    }
  }
  /// <summary>
  /// Method that calls wrapper instance while a database attached.
  /// </summary>
  internal void OnAttachDatabase()
  {
    AddDatabaseReactor();
  }
  // Sync stuff
  internal unsafe OdMgdCmdReactor* m_EditorReactor;
  internal unsafe CFxDocLockReactor* m_DocLockReactor;
  internal ArrayList m_CmdQueue; // for sync\async problem
  /// <summary>
  /// SetLocked writes this flag and IsLocked reads it.
  /// </summary>
  internal bool m_bLocked;
  internal bool m_bDbReactorAttached;
  internal bool m_bCleaned;
  // pointer to editor
  internal Teigha.EditorInput.Editor m_editor;
}

}
