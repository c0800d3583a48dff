/*
 * Holds an opaque native pointer as a HandleRef; internal code builds instances from pointers and
 * reads the pointer back through getCPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgLevelMask__OdDgLevelStatus {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdDgLevelMask__OdDgLevelStatus(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgLevelMask__OdDgLevelStatus() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper gives a zero pointer, so native calls can still be passed a null argument.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgLevelMask__OdDgLevelStatus obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
