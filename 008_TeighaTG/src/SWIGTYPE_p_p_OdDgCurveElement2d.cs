/*
 * Stores a native pointer in a HandleRef, which getCPtr returns for native calls, or a zero handle
 * when given null.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_p_OdDgCurveElement2d {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_p_OdDgCurveElement2d(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_p_OdDgCurveElement2d() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Null maps to a zero pointer with no owner.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_p_OdDgCurveElement2d obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
