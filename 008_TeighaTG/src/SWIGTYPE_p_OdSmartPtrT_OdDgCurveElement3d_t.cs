/*
 * Holds a native pointer inside a HandleRef so it can be passed to native calls as an opaque
 * value, with no members that read or change what it points at.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdSmartPtrT_OdDgCurveElement3d_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdSmartPtrT_OdDgCurveElement3d_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdSmartPtrT_OdDgCurveElement3d_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// A null wrapper yields a zero pointer, so native code receives a null pointer instead of this
  /// throwing.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdSmartPtrT_OdDgCurveElement3d_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
