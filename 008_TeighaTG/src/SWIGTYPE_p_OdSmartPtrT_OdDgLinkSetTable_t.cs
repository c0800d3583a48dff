/*
 * Wraps a native pointer in a HandleRef that getCPtr hands to native calls, with no other access
 * to the pointer.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdSmartPtrT_OdDgLinkSetTable_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdSmartPtrT_OdDgLinkSetTable_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdSmartPtrT_OdDgLinkSetTable_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  /// <summary>
  /// Passing null returns a zero handle rather than failing.
  /// </summary>
  internal static HandleRef getCPtr(SWIGTYPE_p_OdSmartPtrT_OdDgLinkSetTable_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
