/*
 * Holds a raw native pointer to an array of shared pointers as an opaque handle that managed code
 * can only pass back to native calls; it owns nothing and never frees that memory.
 */
namespace PCAD_DOT_NET {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData_t_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData_t_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData_t_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData_t_t_t obj) {
    // A null wrapper maps to a zero handle, so native code receives a null pointer.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
