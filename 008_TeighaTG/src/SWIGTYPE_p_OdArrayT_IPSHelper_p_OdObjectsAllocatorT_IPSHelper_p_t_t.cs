/*
 * Holds a native array pointer in a HandleRef for unmanaged calls; getCPtr returns it, or a
 * zero-pointer handle when given null.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_IPSHelper_p_OdObjectsAllocatorT_IPSHelper_p_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_IPSHelper_p_OdObjectsAllocatorT_IPSHelper_p_t_t(IntPtr cPtr, bool futureUse) {
    // Pairing the pointer with this wrapper keeps the wrapper from being garbage-collected while a
    // native call uses the handle.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_IPSHelper_p_OdObjectsAllocatorT_IPSHelper_p_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_IPSHelper_p_OdObjectsAllocatorT_IPSHelper_p_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
