/*
 * Opaque managed token around a native pointer: getCPtr is the only way the stored HandleRef
 * leaves the class.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdSmartPtrT_OdDgEnvironmentMapTable_t {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdSmartPtrT_OdDgEnvironmentMapTable_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Used by derived classes, this leaves an empty handle with no owner and a zero pointer.
  /// </summary>
  protected SWIGTYPE_p_OdSmartPtrT_OdDgEnvironmentMapTable_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdSmartPtrT_OdDgEnvironmentMapTable_t obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}
}
