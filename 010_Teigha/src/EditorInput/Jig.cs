/*
 * Defines an abstract base for jigs, and each subclass must implement Sampler, which takes the
 * prompts and returns a SamplerStatus. The internal constructor means derived classes have to live
 * in the same assembly. The other virtual members supply defaults: no dynamic dimension data, and
 * no reaction when a dimension value changes.
 */
using Teigha.DatabaseServices;
using System;
using System.Runtime.ExceptionServices;
using Teigha.Runtime;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.DatabaseServices.TransactionManager;
using Teigha.Colors;
using Teigha.ApplicationServices;
using FLT = System.Single;
using WORD = System.UInt16;
using DWORD = System.UInt32;
using UINT = System.UInt32;
using INT32 = System.Int32;
using UINT32 = System.UInt32;
using LONG = System.Int32;
using INT64 = System.Int64;
using BYTE = System.Byte;
using DWORDLONG = System.UInt64;
using HANDLE = System.IntPtr;
using Gs;

namespace Teigha.EditorInput
{
  public abstract class Jig
  {
    internal Jig() {
    }

    /// <summary>
    /// Returns the runtime type of the actual subclass instance, not Jig itself, unless a subclass
    /// overrides this method.
    /// </summary>
    internal virtual System.Type JigType() {
      return this.GetType();
    }

    /// <summary>
    /// By default this returns null whatever dimScale is.
    /// </summary>
    protected internal virtual DynamicDimensionDataCollection GetDynamicDimensionData(double dimScale) {
      return (DynamicDimensionDataCollection)null;
    }

    protected internal abstract SamplerStatus Sampler(JigPrompts prompts);

    protected internal virtual void OnDimensionValueChanged(DynamicDimensionChangedEventArgs e) {
    }
  }
}
