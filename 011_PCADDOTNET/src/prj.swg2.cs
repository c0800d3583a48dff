/*
 * Holds a native service interface pointer as an opaque handle to pass back into native calls; it
 * never frees the object.
 */
namespace PCAD_DOT_NET {

using System;
using System.Runtime.InteropServices;

public class SWIGTYPE_p_cloud__storage__IService {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_cloud__storage__IService(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_cloud__storage__IService() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_cloud__storage__IService obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
