/*
 * Declares fixed-size native value types that have no managed fields: StructLayout Size alone sets
 * how many bytes each occupies (4, 12 or 16), and NativeCppClass marks them as unmanaged types.
 * Each exposes static SpecialName methods, CopyConstruct and usually Destroy, that take raw
 * pointers to the struct. Most forward their pointers to a Module1 function, but SharedDataPtrA
 * and SharedDataPtrB copy their four bytes inline before calling Module1.gmg.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct SharedDataPtrA
{
    /// <summary>
    /// Reads the second pointer's first four bytes as an int, writes them into the first pointer's
    /// struct, then calls Module1.gmg with that int minus 16; for example, a source holding 1040
    /// leaves 1040 in the destination and passes 1024.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(SharedDataPtrA* A_0, SharedDataPtrA* A_1)
    {
        int self__m_pData = *(int*)A_1;
        *(int*)A_0 = self__m_pData;
        Module1.gmg(self__m_pData - 16);
    }
}
/// <summary>
/// CopyConstruct passes both pointers, in the same order, to Module1.gjh, and Destroy passes its
/// single pointer to Module1.gji.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct CFxSubentPathsConstIterator
{
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(CFxSubentPathsConstIterator* A_0, CFxSubentPathsConstIterator* A_1)
    {
        Module1.gjh(A_0, A_1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void Destroy(CFxSubentPathsConstIterator* A_0)
    {
        Module1.gji(A_0);
    }
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct SharedDataPtrB
{
    /// <summary>
    /// Same inline copy as SharedDataPtrA: the four bytes move from the second pointer to the
    /// first, and Module1.gmg receives the copied int minus 16.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(SharedDataPtrB* A_0, SharedDataPtrB* A_1)
    {
        int self__m_pData = *(int*)A_1;
        *(int*)A_0 = self__m_pData;
        Module1.gmg(self__m_pData - 16);
    }
}
/// <summary>
/// CFxString and OdString are both four bytes wide; each CopyConstruct forwards its two pointers in
/// order and each Destroy forwards its one pointer, each type to its own Module1 functions.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct CFxString
{
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(CFxString* A_0, CFxString* A_1)
    {
        Module1.gla(A_0, A_1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void Destroy(CFxString* A_0)
    {
        Module1.gly(A_0);
    }
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct OdString
{
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(OdString* A_0, OdString* A_1)
    {
        Module1.efe(A_0, A_1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void Destroy(OdString* A_0)
    {
        Module1.gmh(A_0);
    }
}
/// <summary>
/// NativeValueHolder follows the same pattern, forwarding both pointers on copy and one pointer on
/// destroy, through Module1.dil and Module1.dik.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct NativeValueHolder
{
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(NativeValueHolder* A_0, NativeValueHolder* A_1)
    {
        Module1.dil(A_0, A_1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void Destroy(NativeValueHolder* A_0)
    {
        Module1.dik(A_0);
    }
}
/// <summary>
/// The outer struct reserves four bytes and has no methods of its own, while its nested
/// MergeOptions reserves twelve bytes and carries its own copy and destroy hooks.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct CFxSelectionSet
{
   /// <summary>
   /// CLSCompliant(false) flags MergeOptions, whose public members take pointers, as outside the
   /// Common Language Specification.
   /// </summary>
   [StructLayout(LayoutKind.Sequential, Size = 12)]
   [System.CLSCompliant(false)]
   [System.Runtime.CompilerServices.NativeCppClass]
   public struct MergeOptions
   {
      [System.Runtime.CompilerServices.SpecialName]
      public unsafe static void CopyConstruct(CFxSelectionSet.MergeOptions* A_0, CFxSelectionSet.MergeOptions* A_1)
      {
         Module1.gps(A_0, A_1);
      }
      [System.Runtime.CompilerServices.SpecialName]
      public unsafe static void Destroy(CFxSelectionSet.MergeOptions* A_0)
      {
         Module1.gpr(A_0);
      }
   }
}
/// <summary>
/// Sixteen bytes, the largest layout here; copy and destroy forward to Module1.gkp and Module1.gko.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[System.Runtime.CompilerServices.NativeCppClass]
internal struct OdCmColor
{
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void CopyConstruct(OdCmColor* A_0, OdCmColor* A_1)
    {
        Module1.gkp(A_0, A_1);
    }
    [System.Runtime.CompilerServices.SpecialName]
    public unsafe static void Destroy(OdCmColor* A_0)
    {
        Module1.gko(A_0);
    }
}
