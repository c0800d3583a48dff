/*
 * Stores a native pointer as a HandleRef so managed code can pass it on unchanged.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark3d_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark3d_t_t(IntPtr cPtr, bool futureUse) {
    // Because the HandleRef refers back to this object, the wrapper stays alive for the length of
    // any native call using it.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark3d_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark3d_t_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
