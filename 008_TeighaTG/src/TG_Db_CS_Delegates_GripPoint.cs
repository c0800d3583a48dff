/*
 * Declares cdecl callback signatures that native code can call through function pointers to reach
 * managed handlers for grip, dimension and context-menu events. Most pass native objects as raw
 * IntPtr, and pThis usually comes first to identify the native caller. The managed side must
 * unwrap these pointers itself. OdGeVector3dValue lets two of the callbacks return a vector by
 * value.
 */
using System;
using System.Runtime.InteropServices;

using Teigha.Core;
namespace Teigha.TG
{

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void GripDimensionDelegate     (IntPtr pThis, IntPtr entId, double dimScale, IntPtr dimData);
/// <summary>
/// The result is returned by value as three doubles, so the struct layout must match the native
/// vector exactly.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate OdGeVector3dValue DimDataSetValueDelegate(IntPtr pThis, IntPtr pEnt, double newValue, IntPtr offset);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate OdGeVector3dValue DimDataSetCustomStringDelegate(IntPtr pThis, IntPtr pEnt, IntPtr sCustomString, IntPtr offset);
/// <summary>
/// Arguments must keep this exact order and count, because native code pushes them positionally
/// with the cdecl convention.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate Teigha.Core.OdResult GripInputPointDelegate(IntPtr pThis, IntPtr entId, IntPtr changedPoint, IntPtr newPoint, IntPtr viewContext, IntPtr viewportId, bool pointComputed, int history, IntPtr lastPoint, IntPtr rawPoint, IntPtr grippedPoint, IntPtr cartesianSnappedPoint, IntPtr osnappedPoint, OsnapMask osnapMask, IntPtr customOsnapModes, OsnapMask osnapOverrides, IntPtr customOsnapOverrides, IntPtr pickedEntities, IntPtr nestedPickedEntities, IntPtr gsSelectionMark, IntPtr keyPointEntities, IntPtr nestedKeyPointEntities, IntPtr keyPointGsSelectionMark, IntPtr alignmentPaths, IntPtr computedPoint);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void GripOpStatusDelegate(IntPtr pThis, IntPtr entId, GripStatus status);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate IntPtr GripToolTipDelegate(IntPtr pThis);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate Teigha.Core.OdResult GripOperationDelegate(IntPtr pThis, IntPtr entId, int iContextFlags);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate Teigha.Core.OdResult GripRtClkHandlerDelegate(IntPtr hotGrips, IntPtr ents, IntPtr menuName, IntPtr menu, IntPtr cb);
/// <summary>
/// With default marshaling, the bool return travels as a four-byte integer, where any nonzero value
/// reads as true.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate bool GripWorldDrawDelegate     (IntPtr pThis, IntPtr pWd, IntPtr entId, DrawType type, IntPtr imageGripPoint, double dGripSize);
/// <summary>
/// The grip size here is an int, while the world-draw callback above takes a double.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void GripViewportDrawDelegate  (IntPtr pThis, IntPtr pWd, IntPtr entId, DrawType type, IntPtr imageGripPoint, int gripSize);
/// <summary>
/// A C# struct is laid out sequentially by default, so x, y and z occupy consecutive doubles, 24
/// bytes in all.
/// </summary>
public struct OdGeVector3dValue 
{
  double            x;
  double            y;
  double            z;
}
/// <summary>
/// Only the item index is passed, with no pThis pointer, so the handler has to know its menu in
/// advance.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
public delegate void ContextMenuItemIndexDelegate(uint itemIndex);
}
