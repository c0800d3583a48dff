/*
 * Stores a native pointer the managed side cannot inspect in a HandleRef, which keeps the wrapper
 * reachable for the length of a platform invoke call.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgPlotStyleSectionOutputColor {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdDgPlotStyleSectionOutputColor(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// The protected constructor leaves a zero pointer with no owner, for use by derived types.
  /// </summary>
  protected SWIGTYPE_p_OdDgPlotStyleSectionOutputColor() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgPlotStyleSectionOutputColor obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
