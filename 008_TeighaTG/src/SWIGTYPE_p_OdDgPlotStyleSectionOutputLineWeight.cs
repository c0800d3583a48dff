/*
 * Carries a native pointer as an opaque HandleRef token, created from a pointer by internal code
 * and unwrapped again by getCPtr when passed to native calls.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgPlotStyleSectionOutputLineWeight {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdDgPlotStyleSectionOutputLineWeight(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgPlotStyleSectionOutputLineWeight() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  /// <summary>
  /// Returns the stored handle, or a zero pointer with no owner when obj is null.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgPlotStyleSectionOutputLineWeight obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
