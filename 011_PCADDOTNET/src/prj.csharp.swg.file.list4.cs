/*
 * Holds a native pointer to an array of shared pointers as an opaque handle that is only passed
 * back into native calls; the wrapper has no finalizer or Dispose, so it never frees the memory.
 */
namespace PCAD_DOT_NET {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_t_t(IntPtr cPtr, bool futureUse) {
    // The futureUse flag is ignored; the handle ties the pointer to this wrapper so the wrapper
    // stays reachable while an interop call uses it.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_OdObjectsAllocatorT_OdSharedPtrT_FxHLR__IHLData__IHLOriginal_t_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
