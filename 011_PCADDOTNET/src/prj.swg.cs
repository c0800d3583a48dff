/*
 * Holds a native browser interface pointer as an opaque handle for passing back to native calls;
 * it never frees the pointed-to object.
 */
namespace PCAD_DOT_NET {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_cloud__storage__IBrowser {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_cloud__storage__IBrowser(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_cloud__storage__IBrowser() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_cloud__storage__IBrowser obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
