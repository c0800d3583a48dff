/*
 * Exposes the open documents as a non-generic collection and acts as the hub for document
 * lifecycle events. Enumeration creates a new DocumentIterator each time, so Count and CopyTo both
 * walk the documents instead of reading a stored total. The active document comes from
 * Module1.ACTIVE_DOCUMENT and is wrapped with Document.Create. GetDocumentWrapper and
 * RemoveDocumentWrapper keep a dictionary that maps each native document pointer to a single
 * managed wrapper. Each event keeps its handlers in a private delegate field, and the matching
 * internal raise_ method calls them synchronously when that field is non-null.
 */
namespace Teigha.ApplicationServices
{
using System;
using System.Collections;
using System.Collections.Generic;
using Runtime = System.Runtime.InteropServices;

public sealed partial class DocumentCollection : MarshalByRefObject, ICollection {
/// <summary>
/// Shared instance handed out by Get; Get returns whatever this field currently holds, including
/// null.
/// </summary>
private static DocumentCollection m_MySelf = null;
public unsafe CFxSaveFormats *m_sfmts;
internal bool m_bDocActiveEnable;

/// <summary>
/// Handler lists for the lock-mode and activation-change events, each built up by its event's add
/// and remove accessors.
/// </summary>
private DocumentActivationChangedEventHandler m_pDocumentActivationChanged;
private DocumentLockModeChangedEventHandler m_pDocumentLockModeChanged;
private DocumentLockModeChangeVetoedEventHandler m_pDocumentLockModeChangeVetoed;
private DocumentLockModeWillChangeEventHandler m_pDocumentLockModeWillChange;

/// <summary>
/// Handler lists for events that share the DocumentCollectionEventHandler signature; each list is
/// null until its first handler is added.
/// </summary>
private DocumentCollectionEventHandler m_pDocumentActivated;
private DocumentCollectionEventHandler m_pDocumentBecameCurrent;
private DocumentCollectionEventHandler m_pDocumentCreated;
private DocumentCollectionEventHandler m_pDocumentCreateStarted;
private DocumentCollectionEventHandler m_pDocumentCreationCanceled;
private DocumentCollectionEventHandler m_pDocumentToBeActivated;
private DocumentCollectionEventHandler m_pDocumentToBeDeactivated;
private DocumentCollectionEventHandler m_pDocumentToBeDestroyed;

private DocumentDestroyedEventHandler m_pDocumentDestroyed;

/// <summary>
/// Key is the native CFxDocument address boxed as IntPtr, so a pointer passed to GetDocumentWrapper
/// twice returns the same Document object.
/// </summary>
private Dictionary<IntPtr, Document> m_DocumentDictionary;

internal static DocumentCollection Get()
{
    return m_MySelf;
}

/// <summary>
/// Adding the same handler twice puts it in the invocation list twice, so it runs twice per raise;
/// Delegate.Remove takes out only the last matching occurrence.
/// </summary>
public event DocumentCollectionEventHandler DocumentActivated
{
    add
    {
        m_pDocumentActivated = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentActivated, value);
    }
    remove
    {
        m_pDocumentActivated = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentActivated, value);
    }
}

/// <summary>
/// Handlers run synchronously on the caller's thread in the order they were added; if one throws,
/// the later ones are skipped and the exception reaches the caller.
/// </summary>
internal void raise_DocumentActivated(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentActivated != null)
        m_pDocumentActivated(sender, e);
}

/// <summary>
/// Writes each enumerated document into consecutive slots starting at index. For example, index 2
/// with three documents fills slots 2, 3 and 4.
/// </summary>
void ICollection.CopyTo(Array arr, Int32 index)
{
    IEnumerator en = GetEnumerator();
    try
    {
        while (en.MoveNext())
        {
            // Array.SetValue throws once index passes the end of the array, so the array must have
            // Count free slots from index onward.
            arr.SetValue(en.Current, index++);
        }
    }
    finally
    {
        // Disposes the enumerator in the finally block, so cleanup also happens when SetValue
        // throws partway through the copy.
        IDisposable d = en as IDisposable;
        if (d != null)
        {
            d.Dispose();
        }
    }
}

/// <summary>
/// The typed overload forwards to the explicit ICollection version, so both overloads share the
/// same bounds behaviour.
/// </summary>
public void CopyTo(Document[] arr, Int32 index)
{
    (this as ICollection).CopyTo( arr, index );
}

/// <summary>
/// Returns a new iterator on every call, so each enumeration starts from the first document.
/// </summary>
public IEnumerator GetEnumerator()
{
    return new DocumentIterator();
}

/// <summary>
/// Calls the one-argument Open, which passes forReadOnly as true, so documents opened this way are
/// read-only.
/// </summary>
public void AppContextOpenDocument(String fileName)
{
    Open(fileName);
}

/// <summary>
/// Calls the callback immediately on the current thread with data and returns only after the
/// callback finishes.
/// </summary>
public void BeginExecuteInCommandContext(Action<Object> cb, Object data)
{
    cb(data);
}

///////////////////////////////////////////////////////////////////////////
/** Description:

    Returns true if and only if the application is the Application
    Context.
*/
public Boolean IsApplicationContext
{
    get
    {
        return true;
    }
}

public unsafe Document MdiActiveDocument
{
    get
    {
        // The native active-document pointer is checked for null, so the property returns null
        // when no document is active.
        CFxDocument *pDoc = Module1.ACTIVE_DOCUMENT();
        if (pDoc != null)
        {
            return Document.Create(pDoc);
        }
        return null;
    }
}

/// <summary>
/// Reports the m_bDocActiveEnable flag as it stands; nothing in this class changes that flag.
/// </summary>
public Boolean DocumentActivationEnabled
{
    get
    {
        if (m_bDocActiveEnable)
            return true;
        else
            return false;
    }
}

/** Description:

    Returns the active document.
*/

public unsafe Document CurrentDocument
{
    // Reads the active document the same way MdiActiveDocument does.
    get
    {
        CFxDocument *pDoc = Module1.ACTIVE_DOCUMENT();
        if (pDoc != null)
        {
            return Document.Create(pDoc);
        }
        return null;
    }
    set
    {
        value.GetImpObj();
    }
}

/** Description:

   Returns the number of open documents.
*/
public Int32 Count
{
    // Counts by running a full enumeration, so the cost grows with the number of open documents.
    get
    {
        IEnumerator en;
        Int32 count = 0;

        en = GetEnumerator();
        try
        {
            // Every successful MoveNext increments the count, whether or not Current casts to
            // Document.
            while (en.MoveNext())
            {
                Document p_doc = (en.Current) as Document;
                count++;
            }
        }
        finally
        {
            // The enumerator is disposed in finally, just as in CopyTo, so the iterator is
            // released even when enumeration throws.
            IDisposable d = en as IDisposable;
            if (d != null)
            {
                d.Dispose();
            }
        }
        return count;
    }
}

/** Description:

   Opens a drawing, given its name.

   Arguments:

   fileName (I) The name of the file that holds the drawing
   forReadOnly (I) Opens the document read only if true
   password (I) Password used to open an encrypted drawing

   Return Value:

    Returns a reference to the opened document
 */
internal Document Open( String fileName, Boolean forReadOnly )
{
    return Open( fileName, forReadOnly, null );
}

/// <summary>
/// With no read-only flag given, the drawing is opened read-only and with a null password.
/// </summary>
internal Document Open( String fileName )
{
    return Open( fileName, true, null );
}

/// <summary>
/// Maps a file type and a DWG version to a DocumentSaveFormat value. It returns null when a pair
/// has no mapping, so callers must check for null before casting the result.
/// </summary>
static internal Enum DocumentFormat(CFxFileData.FileType fileType, OdDb.DwgVersion version)
{
// DXF is the only file type that accepts vAC12, which maps to R12Dxf.
if (fileType == CFxFileData.FileType.kDxfFile) 
{
    if (version == OdDb.DwgVersion.vAC12) return DocumentSaveFormat.R12Dxf;
    else if (version == OdDb.DwgVersion.vAC13) return DocumentSaveFormat.R13Dxf;
    else if (version == OdDb.DwgVersion.vAC14) return DocumentSaveFormat.R14Dxf;
    else if (version == OdDb.DwgVersion.vAC15) return DocumentSaveFormat.R2000Dxf;
    else if (version == OdDb.DwgVersion.vAC18) return DocumentSaveFormat.R2004Dxf;
    else if (version == OdDb.DwgVersion.vAC21) return DocumentSaveFormat.R2007Dxf;
    else if (version == OdDb.DwgVersion.vAC24) return DocumentSaveFormat.R2010Dxf;
    else if (version == OdDb.DwgVersion.vAC27) return DocumentSaveFormat.R2013Dxf;
    else if (version == OdDb.DwgVersion.vAC32) return DocumentSaveFormat.R2018Dxf;
}
else if (fileType == CFxFileData.FileType.kDwgFile) 
{
    // The DWG branch starts at vAC13. For example, kDwgFile with vAC12 matches no case and falls
    // through to the null return.
    if (version == OdDb.DwgVersion.vAC13) return DocumentSaveFormat.R13Dwg;
    else if (version == OdDb.DwgVersion.vAC14) return DocumentSaveFormat.R14Dwg;
    else if (version == OdDb.DwgVersion.vAC15) return DocumentSaveFormat.R2000Dwg;
    else if (version == OdDb.DwgVersion.vAC18) return DocumentSaveFormat.R2004Dwg;
    else if (version == OdDb.DwgVersion.vAC21) return DocumentSaveFormat.R2007Dwg;
    else if (version == OdDb.DwgVersion.vAC24) return DocumentSaveFormat.R2010Dwg;
    else if (version == OdDb.DwgVersion.vAC27) return DocumentSaveFormat.R2013Dwg;
    else if (version == OdDb.DwgVersion.vAC32) return DocumentSaveFormat.R2018Dwg;
}
else if (fileType == CFxFileData.FileType.kStdFile) 
{
    // Standard and template files accept only vAC15 through vAC32, so vAC13 and vAC14 return null
    // for these types.
    if (version == OdDb.DwgVersion.vAC15) return DocumentSaveFormat.R2000Standard;
    else if (version == OdDb.DwgVersion.vAC18) return DocumentSaveFormat.R2004Standard;
    else if (version == OdDb.DwgVersion.vAC21) return DocumentSaveFormat.R2007Standard;
    else if (version == OdDb.DwgVersion.vAC24) return DocumentSaveFormat.R2010Standard;
    else if (version == OdDb.DwgVersion.vAC27) return DocumentSaveFormat.R2013Standard;
    else if (version == OdDb.DwgVersion.vAC32) return DocumentSaveFormat.R2018Standard;
}
else if (fileType == CFxFileData.FileType.kDwtFile) 
{
    if (version == OdDb.DwgVersion.vAC15) return DocumentSaveFormat.R2000Template;
    else if (version == OdDb.DwgVersion.vAC18) return DocumentSaveFormat.R2004Template;
    else if (version == OdDb.DwgVersion.vAC21) return DocumentSaveFormat.R2007Template;
    else if (version == OdDb.DwgVersion.vAC24) return DocumentSaveFormat.R2010Template;
    else if (version == OdDb.DwgVersion.vAC27) return DocumentSaveFormat.R2013Template;
    else if (version == OdDb.DwgVersion.vAC32) return DocumentSaveFormat.R2018Template;
}
else if (fileType == CFxFileData.FileType.kUnknownFile && version == OdDb.DwgVersion.kDHL_Unknown)
{ 
    // Unknown is returned only when both the file type and the version are the unknown values; an
    // unknown type paired with a known version returns null.
    return DocumentSaveFormat.Unknown;                                                                   
}

// Reached by any pair without a mapping, and also by any file type other than the ones tested
// above.
return null;

}



/// <summary>
/// Removes the cached wrapper for a native document, so a later GetDocumentWrapper call with the
/// same pointer builds a new Document.
/// </summary>
internal unsafe void RemoveDocumentWrapper( CFxDocument* pDoc )
{
    IntPtr p;
    Document d = null;
    p = new IntPtr((void*)pDoc);
    // Removes the entry only when the lookup finds one, so removing a pointer that was never
    // cached does nothing.
    if (m_DocumentDictionary.TryGetValue(p, out d))
    {
        IntPtr p2;
        p2 = new IntPtr((void*)pDoc);
        m_DocumentDictionary.Remove(p2);
    }
}

/// <summary>
/// Returns the cached wrapper for the pointer, or creates, stores and returns one. Callers
/// therefore get a single Document per native address until RemoveDocumentWrapper drops it.
/// </summary>
internal unsafe Document GetDocumentWrapper( CFxDocument* pDoc )
{
    Document d = null;
    IntPtr p = new IntPtr((void*)pDoc);
    if (m_DocumentDictionary.TryGetValue(p, out d))
    {
        return d;
    }
    else
    {
        // The wrapper is stored right after construction, so the next call with the same pointer
        // finds it and skips construction.
        d = new Document(pDoc);
        IntPtr p2;
        p2 = new IntPtr((void*)pDoc);
        m_DocumentDictionary.Add(p2, d);
        return d;
    }
}

/// <summary>
/// Reports the collection as not synchronized, so callers that share it across threads must do
/// their own locking.
/// </summary>
Boolean ICollection.IsSynchronized
{
    get
    {
        return false;
    }
}

/// <summary>
/// Returns null, so callers cannot lock on SyncRoot and must use a lock object of their own.
/// </summary>
Object ICollection.SyncRoot
{
    get
    {
        return (null);
    }
}

/// <summary>
/// Same add and remove pattern as DocumentActivated, using the DocumentActivationChangedEventArgs
/// signature.
/// </summary>
public event DocumentActivationChangedEventHandler DocumentActivationChanged
{
    add
    {
        m_pDocumentActivationChanged = (DocumentActivationChangedEventHandler)Delegate.Combine(m_pDocumentActivationChanged, value);
    }
    remove
    {
        m_pDocumentActivationChanged = (DocumentActivationChangedEventHandler)Delegate.Remove(m_pDocumentActivationChanged, value);
    }
}

internal void raise_DocumentActivationChanged(Object sender, DocumentActivationChangedEventArgs e)
{
    if (m_pDocumentActivationChanged != null)
        m_pDocumentActivationChanged(sender, e);
}

public event DocumentCollectionEventHandler DocumentBecameCurrent
{
    add
    {
        m_pDocumentBecameCurrent = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentBecameCurrent, value);
    }
    remove
    {
        m_pDocumentBecameCurrent = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentBecameCurrent, value);
    }
}

internal void raise_DocumentBecameCurrent(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentBecameCurrent != null)
        m_pDocumentBecameCurrent(sender, e);
}

public event DocumentCollectionEventHandler DocumentCreated
{
    add
    {
        m_pDocumentCreated = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentCreated, value);
    }
    remove
    {
        m_pDocumentCreated = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentCreated, value);
    }
}

internal void raise_DocumentCreated(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentCreated != null)
        m_pDocumentCreated(sender, e);
}

public event DocumentCollectionEventHandler DocumentCreateStarted
{
    add
    {
        m_pDocumentCreateStarted = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentCreateStarted, value);
    }
    remove
    {
        m_pDocumentCreateStarted = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentCreateStarted, value);
    }
}

internal void raise_DocumentCreateStarted(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentCreateStarted != null)
        m_pDocumentCreateStarted(sender, e);
}

public event DocumentCollectionEventHandler DocumentCreationCanceled
{
    add
    {
        m_pDocumentCreationCanceled = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentCreationCanceled, value);
    }
    remove
    {
        m_pDocumentCreationCanceled = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentCreationCanceled, value);
    }
}

internal void raise_DocumentCreationCanceled(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentCreationCanceled != null)
        m_pDocumentCreationCanceled(sender, e);
}

/// <summary>
/// The destroyed event has its own handler type, so its arguments come as
/// DocumentDestroyedEventArgs rather than DocumentCollectionEventArgs.
/// </summary>
public event DocumentDestroyedEventHandler DocumentDestroyed
{
    add
    {
        m_pDocumentDestroyed = (DocumentDestroyedEventHandler)Delegate.Combine(m_pDocumentDestroyed, value);
    }
    remove
    {
        m_pDocumentDestroyed = (DocumentDestroyedEventHandler)Delegate.Remove(m_pDocumentDestroyed, value);
    }
}

internal void raise_DocumentDestroyed(Object sender, DocumentDestroyedEventArgs e)
{
    if (m_pDocumentDestroyed != null)
        m_pDocumentDestroyed(sender, e);
}

/// <summary>
/// The three lock-mode events each have a handler type and event-args type of their own; the add,
/// remove and raise pattern is the same as for the other events.
/// </summary>
public event DocumentLockModeChangedEventHandler DocumentLockModeChanged
{
    add
    {
        m_pDocumentLockModeChanged = (DocumentLockModeChangedEventHandler)Delegate.Combine(m_pDocumentLockModeChanged, value);
    }
    remove
    {
        m_pDocumentLockModeChanged = (DocumentLockModeChangedEventHandler)Delegate.Remove(m_pDocumentLockModeChanged, value);
    }
}

internal void raise_DocumentLockModeChanged(Object sender, DocumentLockModeChangedEventArgs e)
{
    if (m_pDocumentLockModeChanged != null)
        m_pDocumentLockModeChanged(sender, e);
}

public event DocumentLockModeChangeVetoedEventHandler DocumentLockModeChangeVetoed
{
    add
    {
        m_pDocumentLockModeChangeVetoed = (DocumentLockModeChangeVetoedEventHandler)Delegate.Combine(m_pDocumentLockModeChangeVetoed, value);
    }
    remove
    {
        m_pDocumentLockModeChangeVetoed = (DocumentLockModeChangeVetoedEventHandler)Delegate.Remove(m_pDocumentLockModeChangeVetoed, value);
    }
}

internal void raise_DocumentLockModeChangeVetoed(Object sender, DocumentLockModeChangeVetoedEventArgs e)
{
    if (m_pDocumentLockModeChangeVetoed != null)
        m_pDocumentLockModeChangeVetoed(sender, e);
}

public event DocumentLockModeWillChangeEventHandler DocumentLockModeWillChange
{
    add
    {
        m_pDocumentLockModeWillChange = (DocumentLockModeWillChangeEventHandler)Delegate.Combine(m_pDocumentLockModeWillChange, value);
    }
    remove
    {
        m_pDocumentLockModeWillChange = (DocumentLockModeWillChangeEventHandler)Delegate.Remove(m_pDocumentLockModeWillChange, value);
    }
}

internal void raise_DocumentLockModeWillChange(Object sender, DocumentLockModeWillChangeEventArgs e)
{
    if (m_pDocumentLockModeWillChange != null)
        m_pDocumentLockModeWillChange(sender, e);
}

public event DocumentCollectionEventHandler DocumentToBeActivated
{
    add
    {
        m_pDocumentToBeActivated = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentToBeActivated, value);
    }
    remove
    {
        m_pDocumentToBeActivated = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentToBeActivated, value);
    }
}

internal void raise_DocumentToBeActivated(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentToBeActivated != null)
        m_pDocumentToBeActivated(sender, e);
}

public event DocumentCollectionEventHandler DocumentToBeDeactivated
{
    add
    {
        m_pDocumentToBeDeactivated = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentToBeDeactivated, value);
    }
    remove
    {
        m_pDocumentToBeDeactivated = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentToBeDeactivated, value);
    }
}

internal void raise_DocumentToBeDeactivated(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentToBeDeactivated != null)
        m_pDocumentToBeDeactivated(sender, e);
}

public event DocumentCollectionEventHandler DocumentToBeDestroyed
{
    add
    {
        m_pDocumentToBeDestroyed = (DocumentCollectionEventHandler)Delegate.Combine(m_pDocumentToBeDestroyed, value);
    }
    remove
    {
        m_pDocumentToBeDestroyed = (DocumentCollectionEventHandler)Delegate.Remove(m_pDocumentToBeDestroyed, value);
    }
}

/// <summary>
/// Like every raise_ method here, it checks for null first, so raising an event that has no
/// handlers does nothing.
/// </summary>
internal void raise_DocumentToBeDestroyed(Object sender, DocumentCollectionEventArgs e)
{
    if (m_pDocumentToBeDestroyed != null)
        m_pDocumentToBeDestroyed(sender, e);
}

}	//	end class DocumentCollection

}	//	end namespace Teigha.ApplicationServices
