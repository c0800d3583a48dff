/*
 * Keeps an opaque native pointer in a HandleRef; instances come from internal code holding a
 * pointer and are turned back into one by getCPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgPs__DgFillStyle {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdDgPs__DgFillStyle(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgPs__DgFillStyle() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  /// <summary>
  /// When obj is null the result is a zero pointer, not an exception.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgPs__DgFillStyle obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
