/*
 * Gives a native pointer a distinct managed type so it cannot be mixed up with other wrapped
 * pointers.
 */
namespace Teigha.TG {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystem_t_t {
  private HandleRef swigCPtr;

  /// <summary>
  /// The second argument is not read; only cPtr is stored.
  /// </summary>
  internal SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystem_t_t(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystem_t_t() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_OdArrayT_OdSmartPtrT_OdDgGeoDataCoordinateSystem_t_t obj) {
    // Returns the stored handle, or a zero handle with no wrapper when obj is null.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
