/*
 * Wraps a native pointer so it can travel between native calls as one typed managed object.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgElement_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgElement_t_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgElement_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgElement_t_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgElement_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgElement_t_t_t() {
    // Derived classes start with no owner and a zero pointer, the same value getCPtr returns for
    // null.
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgElement_t_OdObjectsAllocatorT_OdSmartPtrT_OdDgElement_t_t_t obj) {
    // The stored HandleRef is returned as is, so every call sees the pointer captured at
    // construction.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
