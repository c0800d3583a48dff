/*
 * Holds a native pointer as an opaque HandleRef, exposing nothing but construction and getCPtr, so
 * it serves only as a value passed back into native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgTransactionReactor {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdDgTransactionReactor(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Derived types get a zero pointer with no owner from this constructor.
  /// </summary>
  protected SWIGTYPE_p_OdDgTransactionReactor() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgTransactionReactor obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
