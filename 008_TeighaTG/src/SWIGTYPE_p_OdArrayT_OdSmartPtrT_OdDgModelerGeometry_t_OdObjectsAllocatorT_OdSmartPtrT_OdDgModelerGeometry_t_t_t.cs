/*
 * Holds an opaque native pointer in a HandleRef and hands it back to native calls through getCPtr.
 * It frees nothing and has no other operations.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgModelerGeometry_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgModelerGeometry_t_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgModelerGeometry_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgModelerGeometry_t_t_t(IntPtr cPtr, bool futureUse) {
    // Passing this as the handle's wrapper keeps the object reachable during a native call;
    // futureUse is ignored.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgModelerGeometry_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgModelerGeometry_t_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgModelerGeometry_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgModelerGeometry_t_t_t obj) {
    // A null wrapper maps to a zero pointer, so null can be passed through.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
