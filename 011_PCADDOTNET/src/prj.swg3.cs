/*
 * Holds a native pointer to a services interface as an opaque handle; the wrapper owns nothing and
 * never frees it.
 */
namespace PCAD_DOT_NET {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_cloud__storage__IServices {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_cloud__storage__IServices(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_cloud__storage__IServices() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_cloud__storage__IServices obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
