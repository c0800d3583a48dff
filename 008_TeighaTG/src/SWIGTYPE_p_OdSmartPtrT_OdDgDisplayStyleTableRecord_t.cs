/*
 * Keeps a raw native pointer in a HandleRef, giving managed code a typed token for it; nothing
 * here dereferences it or releases what it points at.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdSmartPtrT_OdDgDisplayStyleTableRecord_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// Pairing the pointer with this wrapper keeps the wrapper reachable until any native call
  /// receiving the handle returns.
  /// </summary>
  internal SWIGTYPE_p_OdSmartPtrT_OdDgDisplayStyleTableRecord_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdSmartPtrT_OdDgDisplayStyleTableRecord_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdSmartPtrT_OdDgDisplayStyleTableRecord_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
