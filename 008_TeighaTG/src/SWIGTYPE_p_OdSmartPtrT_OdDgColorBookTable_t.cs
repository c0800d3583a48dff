/*
 * Stores a native pointer in a HandleRef as an opaque token, which keeps this wrapper alive while
 * the pointer is being passed to a native call.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdSmartPtrT_OdDgColorBookTable_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdSmartPtrT_OdDgColorBookTable_t(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdSmartPtrT_OdDgColorBookTable_t() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper maps to a zero pointer, otherwise the stored handle is returned as is.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdSmartPtrT_OdDgColorBookTable_t obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
