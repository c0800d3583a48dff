/*
 * Keeps a native pointer inside a typed wrapper; the class itself never allocates or releases
 * native memory.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystemCategory_t_t {
  /// <summary>
  /// Set only in the constructors and never changed afterwards, so the wrapped address stays fixed
  /// for the object's lifetime.
  /// </summary>
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystemCategory_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystemCategory_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystemCategory_t_t obj) {
    // Maps null to a zero-pointer HandleRef instead of throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
