/*
 * Wraps an opaque native pointer in a HandleRef for handing to native calls.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark2d_t_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark2d_t_t(IntPtr cPtr, bool futureUse) {
    // Any IntPtr, including zero, is accepted as given without a check.
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark2d_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgKMLPlacemark2d_t_t obj) {
    // A null argument becomes a zero pointer, which native code receives as null.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
