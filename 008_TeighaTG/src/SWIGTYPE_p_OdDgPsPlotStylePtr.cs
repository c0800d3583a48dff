/*
 * Wraps a native pointer in a HandleRef without giving access to what it points to, letting the
 * value travel between native calls unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Teigha.TG {

public class SWIGTYPE_p_OdDgPsPlotStylePtr {
  private HandleRef swigCPtr;

  /// <summary>
  /// The handle ties cPtr to this wrapper; the bool parameter has no effect.
  /// </summary>
  internal SWIGTYPE_p_OdDgPsPlotStylePtr(global::System.IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdDgPsPlotStylePtr() {
    swigCPtr = new HandleRef(null, global::System.IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdDgPsPlotStylePtr obj) {
    return (obj == null) ? new HandleRef(null, global::System.IntPtr.Zero) : obj.swigCPtr;
  }
}

}
