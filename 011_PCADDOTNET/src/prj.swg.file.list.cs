/*
 * Gives managed code geometry queries on native solids and entities: face normals, closest points
 * on a face, ray hits and the edges of a face. Each method passes the handles of its arguments to
 * a matching native function, then rethrows any exception the native side left pending, so native
 * errors appear as managed exceptions. The wrapper may own its native object; Dispose, or the
 * finalizer as a fallback, deletes it at most once and then clears the handle.
 */
namespace PCAD_DOT_NET {

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

public class CFxGeomUtils2 : global::System.IDisposable {
  /// <summary>
  /// Handle to the native object; it becomes a zero handle after Dispose.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper must delete the native object; Dispose sets it to false before
  /// deleting, so no second delete happens.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Per-instance lock so that concurrent Dispose calls cannot both reach the native delete.
  /// </summary>
  private object locker = new object();

  /// <summary>
  /// Wraps an existing native pointer; pass cMemoryOwn true only if this wrapper should delete it
  /// on Dispose.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public CFxGeomUtils2(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Returns the zero handle for a null wrapper, which native code receives as a null pointer.
  /// </summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public static HandleRef getCPtr(CFxGeomUtils2 obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Fallback for wrappers that were never disposed; it runs the same release path as Dispose.
  /// </summary>
  ~CFxGeomUtils2() {
    Dispose();
  }

  public virtual void Dispose() {
    // A zero handle means the object is already disposed or was never bound, so deletion is
    // skipped.
    if(swigCPtr.Handle != IntPtr.Zero) {
      if (swigCMemOwn) {
        lock(locker) {
        // Checked again inside the lock because another thread may have finished disposing between
        // the outer test and taking the lock.
        if (swigCPtr.Handle != IntPtr.Zero && swigCMemOwn) {
          swigCMemOwn = false;
          PCADGlobalsPINVOKE.delete_CFxGeomUtils2(swigCPtr);
        }
        }
        swigCMemOwn = false;
      }
      // Cleared even when the object is not owned, so later method calls pass a null pointer
      // instead of a stale one.
      swigCPtr = new HandleRef(null, IntPtr.Zero);
    }
    // Once release has run, the finalizer has nothing left to do, so it is cancelled.
    GC.SuppressFinalize(this);
  }

  public virtual bool GetNormalOfPlanarFace(Teigha.TD.OdDb3dSolid pSolid, Teigha.TD.OdDbFullSubentPath face, Teigha.Core.OdGeVector3d normal) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_GetNormalOfPlanarFace(swigCPtr, Teigha.TD.OdDb3dSolid.getCPtr(pSolid), Teigha.TD.OdDbFullSubentPath.getCPtr(face), Teigha.Core.OdGeVector3d.getCPtr(normal));
    // The native call returns normally even when it fails, so the pending-exception flag must be
    // read right after it, before the value is returned.
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool GetClosestPointInFace(Teigha.Core.OdGePoint3d pt, Teigha.TD.OdDbEntity pObj, Teigha.TD.OdDbFullSubentPath face, Teigha.Core.OdGePoint3d closest, Teigha.Core.OdGeVector3d Utangent, Teigha.Core.OdGeVector3d Vtangent) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_GetClosestPointInFace(swigCPtr, Teigha.Core.OdGePoint3d.getCPtr(pt), Teigha.TD.OdDbEntity.getCPtr(pObj), Teigha.TD.OdDbFullSubentPath.getCPtr(face), Teigha.Core.OdGePoint3d.getCPtr(closest), Teigha.Core.OdGeVector3d.getCPtr(Utangent), Teigha.Core.OdGeVector3d.getCPtr(Vtangent));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Two overloads share this name: an OdGeDoubleArray last argument selects native entry __SWIG_0,
  /// an OdGePoint3d selects __SWIG_1; the choice is made at compile time by argument type.
  /// </summary>
  public virtual bool shootRayAgainstObject(Teigha.TD.OdDbEntity pObj, double tol, Teigha.Core.OdGePoint3d arg2, Teigha.Core.OdGeVector3d viewDir, Teigha.TD.OdDbSubentIdArraySt subEntIds, Teigha.Core.OdGeDoubleArray parameters) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_shootRayAgainstObject__SWIG_0(swigCPtr, Teigha.TD.OdDbEntity.getCPtr(pObj), tol, Teigha.Core.OdGePoint3d.getCPtr(arg2), Teigha.Core.OdGeVector3d.getCPtr(viewDir), Teigha.TD.OdDbSubentIdArraySt.getCPtr(subEntIds), Teigha.Core.OdGeDoubleArray.getCPtr(parameters));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool shootRayAgainstObject(Teigha.TD.OdDbEntity pObj, double tol, Teigha.Core.OdGePoint3d arg2, Teigha.Core.OdGeVector3d viewDir, Teigha.TD.OdDbSubentIdArraySt subEntIds, Teigha.Core.OdGePoint3d pickPoint) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_shootRayAgainstObject__SWIG_1(swigCPtr, Teigha.TD.OdDbEntity.getCPtr(pObj), tol, Teigha.Core.OdGePoint3d.getCPtr(arg2), Teigha.Core.OdGeVector3d.getCPtr(viewDir), Teigha.TD.OdDbSubentIdArraySt.getCPtr(subEntIds), Teigha.Core.OdGePoint3d.getCPtr(pickPoint));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// Same overload split as shootRayAgainstObject, but takes a native vector of entity pointers in
  /// place of a single entity.
  /// </summary>
  public virtual bool shootRayAgainstArrayObjects(SWIGTYPE_p_std__vectorT_OdSmartPtrT_OdDbEntity_t_t pObjs, double tol, Teigha.Core.OdGePoint3d arg2, Teigha.Core.OdGeVector3d viewDir, Teigha.TD.OdDbSubentIdArraySt subEntIds, Teigha.Core.OdGeDoubleArray parameters) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_shootRayAgainstArrayObjects__SWIG_0(swigCPtr, SWIGTYPE_p_std__vectorT_OdSmartPtrT_OdDbEntity_t_t.getCPtr(pObjs), tol, Teigha.Core.OdGePoint3d.getCPtr(arg2), Teigha.Core.OdGeVector3d.getCPtr(viewDir), Teigha.TD.OdDbSubentIdArraySt.getCPtr(subEntIds), Teigha.Core.OdGeDoubleArray.getCPtr(parameters));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public virtual bool shootRayAgainstArrayObjects(SWIGTYPE_p_std__vectorT_OdSmartPtrT_OdDbEntity_t_t pObjs, double tol, Teigha.Core.OdGePoint3d arg2, Teigha.Core.OdGeVector3d viewDir, Teigha.TD.OdDbSubentIdArraySt subEntIds, Teigha.Core.OdGePoint3d pickPoint) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_shootRayAgainstArrayObjects__SWIG_1(swigCPtr, SWIGTYPE_p_std__vectorT_OdSmartPtrT_OdDbEntity_t_t.getCPtr(pObjs), tol, Teigha.Core.OdGePoint3d.getCPtr(arg2), Teigha.Core.OdGeVector3d.getCPtr(viewDir), Teigha.TD.OdDbSubentIdArraySt.getCPtr(subEntIds), Teigha.Core.OdGePoint3d.getCPtr(pickPoint));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// The edge paths array is passed by handle, so native code works on the caller's array instance.
  /// </summary>
  public virtual bool GetEdgesFromFace(Teigha.TD.OdDb3dSolid p3dSolid, Teigha.TD.OdDbFullSubentPath face, Teigha.TD.OdDbFullSubentPathArray edgePaths) {
    bool ret = PCADGlobalsPINVOKE.CFxGeomUtils2_GetEdgesFromFace(swigCPtr, Teigha.TD.OdDb3dSolid.getCPtr(p3dSolid), Teigha.TD.OdDbFullSubentPath.getCPtr(face), Teigha.TD.OdDbFullSubentPathArray.getCPtr(edgePaths));
    if (PCADGlobalsPINVOKE.SWIGPendingException.Pending) throw PCADGlobalsPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
