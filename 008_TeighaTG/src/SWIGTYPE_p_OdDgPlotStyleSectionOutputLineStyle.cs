/*
 * Opaque holder for a native pointer with no members beyond construction and getCPtr, so callers
 * can only hand it back to native code.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgPlotStyleSectionOutputLineStyle {
  private HandleRef swigCPtr;

  /// <summary>
  /// cPtr is stored as given, with no check for zero; the futureUse flag is ignored.
  /// </summary>
  internal SWIGTYPE_p_OdDgPlotStyleSectionOutputLineStyle(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgPlotStyleSectionOutputLineStyle() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgPlotStyleSectionOutputLineStyle obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
