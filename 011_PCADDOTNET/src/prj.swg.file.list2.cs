/*
 * Controls a native drawing cache: starting and ending a write against a platform context,
 * checking its state, playing it back at a given size and transform, and destroying its contents.
 * Every call forwards the handle and rethrows any pending native exception. The wrapper checks no
 * state itself, so call order is left to the caller.
 */
namespace PCAD_DOT_NET {

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

public class CFxGLCache : global::System.IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True only while this wrapper must delete the native cache; cleared before the delete runs.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Guards the native delete against concurrent Dispose calls.
  /// </summary>
  private object locker = new object();

  [EditorBrowsable(EditorBrowsableState.Never)]
  public CFxGLCache(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  [EditorBrowsable(EditorBrowsableState.Never)]
  public static HandleRef getCPtr(CFxGLCache obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~CFxGLCache() {
    Dispose();
  }

  /// <summary>
  /// Deletes the native cache at most once, using a recheck inside the lock, then clears the handle
  /// and cancels finalization.
  /// </summary>
  public virtual void Dispose() {
    if(swigCPtr.Handle != IntPtr.Zero) {
      if (swigCMemOwn) {
        lock(locker) {
        if (swigCPtr.Handle != IntPtr.Zero && swigCMemOwn) {
          swigCMemOwn = false;
          PCADGlobalsPINVOKE.delete_CFxGLCache(swigCPtr);
        }
        }
        swigCMemOwn = false;
      }
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }
    GC.SuppressFinalize(this);
  }

  /// <summary>
  /// Calls the native destroy routine but keeps the handle and ownership flag, so the wrapper stays
  /// usable and a later Dispose still deletes the object.
  /// </summary>
  public virtual void Destroy() {
    PCADGlobalsPINVOKE.CFxGLCache_Destroy(swigCPtr);
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// A null context is sent to native code as a null pointer.
  /// </summary>
  public virtual void StartWriting(SWIGTYPE_p_CFxGLPlatformContext pGlobalContext) {
    PCADGlobalsPINVOKE.CFxGLCache_StartWriting(swigCPtr, SWIGTYPE_p_CFxGLPlatformContext.getCPtr(pGlobalContext));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void EndWriting() {
    PCADGlobalsPINVOKE.CFxGLCache_EndWriting(swigCPtr);
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool IsWriting() {
    bool ret = PCADGlobalsPINVOKE.CFxGLCache_IsWriting(swigCPtr);
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool IsWritten() {
    bool ret = PCADGlobalsPINVOKE.CFxGLCache_IsWritten(swigCPtr);
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Width and height pass through unchanged; the matrices go by handle, so a null matrix arrives
  /// as a null pointer.
  /// </summary>
  public virtual void Play(int iWidth, int iHeight, Teigha.Core.OdGeMatrix3d projection, Teigha.Core.OdGeMatrix3d model) {
    PCADGlobalsPINVOKE.CFxGLCache_Play(swigCPtr, iWidth, iHeight, Teigha.Core.OdGeMatrix3d.getCPtr(projection), Teigha.Core.OdGeMatrix3d.getCPtr(model));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool IsEmpty() {
    bool ret = PCADGlobalsPINVOKE.CFxGLCache_IsEmpty(swigCPtr);
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
