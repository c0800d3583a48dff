/*
 * Wraps a native protocol-extension object that reads and edits the item type instances attached
 * to an OdDgElement. Each call passes this wrapper's handle, and usually the element's handle, to
 * a TG_DbPINVOKE entry point. It then rethrows any exception the native side left pending. Whether
 * this wrapper deletes the native object is tracked by swigCMemOwn. cast and createObject set that
 * flag according to whether a memory transaction is current, and Dispose deletes the native object
 * only while the flag is set.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class OdDgItemTypesGraphicsElementPE : Teigha.Core.OdRxObject {
  /// <summary>
  /// Holds the native pointer used by this class's own calls. Dispose zeroes it, so a second
  /// Dispose skips deletion.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// Per-instance lock that keeps the finalizer and an explicit Dispose from both deleting the
  /// native object.
  /// </summary>
  private object locker = new object();

  /// <summary>
  /// The base receives the pointer adjusted by SWIGUpcast, while swigCPtr keeps the unadjusted one.
  /// cMemoryOwn decides whether Dispose deletes the native object.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public OdDgItemTypesGraphicsElementPE(IntPtr cPtr, bool cMemoryOwn) : base(TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public static HandleRef getCPtr(OdDgItemTypesGraphicsElementPE obj) {
    // A null wrapper yields a zero handle, so native calls get a null pointer instead of this
    // throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
  
  ~OdDgItemTypesGraphicsElementPE() {
    Dispose();
  }
  
  public override void Dispose() {
    if(swigCPtr.Handle != IntPtr.Zero) {
      if (swigCMemOwn) {
        lock(locker) {
          // Rechecked inside the lock because another thread may have released the object between
          // the outer test and acquiring the lock.
          if(swigCPtr.Handle != IntPtr.Zero && swigCMemOwn) {
            swigCMemOwn = false;
            TG_DbPINVOKE.delete_OdDgItemTypesGraphicsElementPE(swigCPtr);
          }
        }
        swigCMemOwn = false;
      }
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }
    // Suppressing finalization stops the finalizer from running Dispose again once cleanup is
    // done.
    GC.SuppressFinalize(this);
    base.Dispose();
  }
  
  public static OdDgItemTypesGraphicsElementPE cast(Teigha.Core.OdRxObject pObj) {
    // With a transaction active, the owning wrapper is handed to the transaction through
    // AddObject, and a second, non-owning wrapper over the same pointer is returned. Disposing the
    // returned object therefore never deletes the native one. Without a transaction, the returned
    // wrapper owns it.
    Teigha.Core.MemoryTransaction mt = Teigha.Core.MemoryManager.GetMemoryManager().GetCurrentTransaction();
    IntPtr ptr = TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_cast(Teigha.Core.OdRxObject.getCPtr(pObj));
    OdDgItemTypesGraphicsElementPE ret = null;
    if(mt != null) {
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, true);
        mt.AddObject(ret);
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, false);
    } else {
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, true);

    }
    // Native failures are recorded rather than thrown across the boundary, so each call checks and
    // rethrows them here.
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  
  public static Teigha.Core.OdRxClass desc() {
    // Wrapped as non-owning, so disposing the returned class descriptor leaves the native
    // descriptor intact.
    Teigha.Core.OdRxClass ret = (Teigha.Core.OdRxClass)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(Teigha.Core.OdRxClass), TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_desc(), false);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Teigha.Core.OdRxClass isA() {
    Teigha.Core.OdRxClass ret = (Teigha.Core.OdRxClass)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(Teigha.Core.OdRxClass), TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_isA(swigCPtr), false);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public override Teigha.Core.OdRxObject queryX(Teigha.Core.OdRxClass protocolClass) {
    // The result is typed only as OdRxObject and is non-owning; callers need their own cast to
    // reach the protocol type.
    Teigha.Core.OdRxObject ret = Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(Teigha.Core.OdRxObject), TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_queryX(swigCPtr, Teigha.Core.OdRxClass.getCPtr(protocolClass)), false);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  
  /// <summary>
  /// Follows the same ownership split as cast: the transaction gets the owning wrapper, and the
  /// caller gets a non-owning one.
  /// </summary>
  public static OdDgItemTypesGraphicsElementPE createObject() {
    Teigha.Core.MemoryTransaction mt = Teigha.Core.MemoryManager.GetMemoryManager().GetCurrentTransaction();
    IntPtr ptr = TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_createObject();
    OdDgItemTypesGraphicsElementPE ret = null;
    if(mt != null) {
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, true);
        mt.AddObject(ret);
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, false);
    } else {
        ret = (OdDgItemTypesGraphicsElementPE)Teigha.Core.Helpers.odrxCreateObjectInternalUniversal(typeof(OdDgItemTypesGraphicsElementPE), ptr, true);

    }
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  
  /// <summary>
  /// Every get and set goes straight to the native field, so no value is cached on the managed
  /// side.
  /// </summary>
  public int m_references { 
    set {
      TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_m_references_set(swigCPtr, value);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      int ret = TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_m_references_get(swigCPtr);
      if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }
  
  public virtual uint getItemTypeInstanceCount(OdDgElement obj) {
    uint ret = TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_getItemTypeInstanceCount(swigCPtr, OdDgElement.getCPtr(obj));
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  
  /// <summary>
  /// Returns a fresh owning wrapper, so disposing it deletes that native instance object.
  /// </summary>
  public virtual OdDgItemTypeInstance getItemTypeInstance(OdDgElement obj, uint uIndex) {
    OdDgItemTypeInstance ret = new OdDgItemTypeInstance(TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_getItemTypeInstance(swigCPtr, OdDgElement.getCPtr(obj), uIndex), true);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }
  
  /// <summary>
  /// Overwrites the instance at uIndex, whereas addItemTypeInstance appends one without an index.
  /// </summary>
  public virtual void setItemTypeInstance(OdDgElement obj, uint uIndex, OdDgItemTypeInstance itemType) {
    TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_setItemTypeInstance(swigCPtr, OdDgElement.getCPtr(obj), uIndex, OdDgItemTypeInstance.getCPtr(itemType));
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  }
  
  public virtual void addItemTypeInstance(OdDgElement obj, OdDgItemTypeInstance itemType) {
    TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_addItemTypeInstance(swigCPtr, OdDgElement.getCPtr(obj), OdDgItemTypeInstance.getCPtr(itemType));
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  }
  
  public virtual void deleteItemTypeInstance(OdDgElement obj, uint uIndex) {
    TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_deleteItemTypeInstance(swigCPtr, OdDgElement.getCPtr(obj), uIndex);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
  }
  
  /// <summary>
  /// Static and given a raw pointer instead of swigCPtr, so it can run before any wrapper for that
  /// pointer exists.
  /// </summary>
  protected static string getRealClassName(IntPtr ptr) {
    string ret = TG_DbPINVOKE.OdDgItemTypesGraphicsElementPE_getRealClassName(ptr);
    if (TG_DbPINVOKE.SWIGPendingException.Pending) throw TG_DbPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
