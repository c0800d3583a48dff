/*
 * Declares two cdecl callback signatures whose native arguments arrive as raw IntPtr pointers.
 */
using System;
using System.Runtime.InteropServices;

using Teigha.Core;
namespace Teigha.TG
{

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate int OdDbMTextEnumDelegate(IntPtr pFragment, IntPtr userData);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate IntPtr OdDgLinkageFactoryFuncDelegate(IntPtr pThis, IntPtr pEnt);
}
