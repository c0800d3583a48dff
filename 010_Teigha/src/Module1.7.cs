/*
 * Most of these helpers read or write fields at fixed byte offsets of raw native pointers, so each
 * is correct only while those offsets match the native layouts. Several array handles store a
 * pointer to their data, with a reference-count header 16 bytes before it. Assigning copies that
 * pointer and passes the header to UpdateBufferRef. One group of helpers serves an ordered tree of
 * CFxString keys built from 24-byte nodes: left, parent and right links at offsets 0, 4 and 8, a
 * colour byte at 12, a nil byte at 13 and the value from 16, all ordered through CompareStrings.
 * Other helpers manage an image list, a lazily created UI context and a recursive map-node copy,
 * and many allocator, move and forward helpers just return their argument.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using std;

internal partial class Module1
{
	internal unsafe static OdRxClass* GetAppDataClass(OdDbGripData* a)
	{
		// The class pointer sits at byte offset 4 of the grip data and is returned as read; a is
		// not checked for null.
		return *(OdRxClass**)((byte*)a + 4);
	}

	internal unsafe static OdGePoint3d* GetAlternateBasePoint(OdDbGripData* a)
	{
		// Returns the pointer stored at offset 32, not a copy of the point, so writing through the
		// result changes the point it refers to.
		return *(OdGePoint3d**)((byte*)a + 32);
	}

	internal unsafe static uint GetGripBitFlags(OdDbGripData* a)
	{
		// The flags are read as one 32-bit unsigned value at offset 60; individual bits are left
		// for the caller to test.
		return *(uint*)((byte*)a + 60);
	}

	internal unsafe static OdGsCullingPrimitive.PrimitiveType GetPrimitiveType(OdGsCullingBBox* a)
	{
		// Each GetPrimitiveType overload returns a constant chosen by the argument's static type
		// and never reads a.
		return OdGsCullingPrimitive.PrimitiveType.kPrimBBox;
	}

	internal unsafe static OdGsCullingPrimitive.PrimitiveType GetPrimitiveType(OdGsCullingBSphere* a)
	{
		return OdGsCullingPrimitive.PrimitiveType.kPrimBSphere;
	}

	internal unsafe static void DestroySphere(OdGeSphere* a)
	{
		// Sphere and surface are destroyed through the general 3D entity path. The pointer is
		// reinterpreted at the same address, so the entity part must start the object.
		DestroyEntity3d((OdGeEntity3d*)a);
	}

	internal unsafe static void DestroySurface(OdGeSurface* a)
	{
		DestroyEntity3d((OdGeEntity3d*)a);
	}

	internal unsafe static OdGsCullingPrimitive.PrimitiveType GetPrimitiveType(OdGsCullingOBBox* a)
	{
		return OdGsCullingPrimitive.PrimitiveType.kPrimOBBox;
	}

	/// <summary>
	/// Move construction first puts a into the empty state: pointer 0, value 0 and flag byte 1. It
	/// then swaps with rh, so a ends up with rh's old contents and rh holds the empty state.
	/// </summary>
	[SpecialName]
	internal unsafe static OdDbPlotSettingsValidator2.FlagResetter* MoveConstructFlagResetter(OdDbPlotSettingsValidator2.FlagResetter* a, OdDbPlotSettingsValidator2.FlagResetter* rh)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(sbyte*)((byte*)a + 8) = 1;
		// The reset has to come before the swap; otherwise rh would receive whatever bytes a held
		// before construction.
		SwapFlagResetter(a, rh);
		return a;
	}

	/// <summary>
	/// Exchanges three fields one at a time: the pointer at offset 0, the 32-bit value at 4 and the
	/// flag byte at 8. Bytes beyond offset 8 are not touched.
	/// </summary>
	internal unsafe static void SwapFlagResetter(OdDbPlotSettingsValidator2.FlagResetter* a, OdDbPlotSettingsValidator2.FlagResetter* rh)
	{
		uint* ptr = *(uint**)a;
		*(uint**)a = *(uint**)rh;
		*(uint**)rh = ptr;
		uint num = *(uint*)((byte*)a + 4);
		*(uint*)((byte*)a + 4) = *(uint*)((byte*)rh + 4);
		*(uint*)((byte*)rh + 4) = num;
		// The flag is read as a byte and tested for nonzero, then written back as a bool, so any
		// nonzero byte from a arrives in rh as the value true.
		bool flag = *((byte*)a + 8) != 0;
		*((byte*)a + 8) = *((byte*)rh + 8);
		*(bool*)((byte*)rh + 8) = flag;
	}

	internal unsafe static void ReleaseDashBuffer(asi* a)
	{
		// The stored pointer addresses the dash data, and the buffer header starts 16 bytes
		// earlier; that header is what gets released, matching GetBuffer below.
		ReleaseArrayBuffer((asi.Buffer*)(*(byte**)a - 16));
	}

	[SpecialName]
	internal unsafe static xu* Assign(xu* a, xu* source)
	{
		// The two handles now share one buffer. UpdateBufferRef is given the header found 16 bytes
		// before the shared data pointer.
		byte* data = *(byte**)source;
		*(byte**)a = data;
		UpdateBufferRef((OdRefCounter*)(data - 16));
		return a;
	}

	internal unsafe static awi* AssignValue(awi* a, int value)
	{
		*(int*)a = value;
		return a;
	}

	internal unsafe static ushort* GetImageAt(ATL.awz* a, int nIndex)
	{
		// Valid indices run from 0 to count minus 1, with the count at offset 4. For example, with
		// a count of 3, index 3 or -1 goes to RaiseException.
		if (nIndex >= 0 && nIndex < *(int*)((byte*)a + 4))
		{
			// Arithmetic on a ushort pointer advances two bytes per step, so entry n is found at
			// the buffer address plus 2n bytes.
			return *(ushort**)a + nIndex;
		}
		// The null return is reached only if RaiseException returns control to this method.
		RaiseException(3221225612u, 1u, 0u, null);
		return null;
	}

	internal unsafe static void RemoveAllImages(ATL.awz* a)
	{
		void* buffer = *(void**)a;
		// The buffer is freed only when present, and the pointer is then cleared, so a second call
		// does not free the same block again.
		if (buffer != null)
		{
			free(buffer);
			*(void**)a = null;
		}
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
	}

	internal unsafe static int GetImageCount(ATL.awz* a)
	{
		return *(int*)((byte*)a + 4);
	}

	/// <summary>
	/// Zeroing all three fields gives the same state RemoveAllImages leaves, so a fresh list can be
	/// cleared or destroyed before anything is added.
	/// </summary>
	internal unsafe static ATL.awz* CImageList(ATL.awz* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(int*)((byte*)a + 8) = 0;
		return a;
	}

	[SpecialName]
	internal unsafe static fq* Assign(fq* a, fq* source)
	{
		byte* data = *(byte**)source;
		*(byte**)a = data;
		UpdateBufferRef((OdRefCounter*)(data - 16));
		return a;
	}

	/// <summary>
	/// These Destroy overloads do nothing; no storage is released through them.
	/// </summary>
	internal unsafe static void Destroy(std.zf* a)
	{
	}

	internal unsafe static void Destroy(std.ze* a)
	{
	}

	internal unsafe static void Destroy(std.zd* a)
	{
	}

	internal unsafe static void DestroyBuffer(fq.Buffer* a)
	{
		// Unlike Assign, which subtracts 16 from a data pointer, this is given the header itself.
		UpdateBufferRef((OdRefCounter*)a);
	}

	internal unsafe static void DestroyBuffer(asi.Buffer* a)
	{
		UpdateBufferRef((OdRefCounter*)a);
	}

	internal unsafe static OdGiDgLinetypeDash* GetBufferData(asi.Buffer* a)
	{
		// This is the inverse of GetBuffer. Data begins 16 bytes past the header, so
		// GetBufferData(GetBuffer(x)) gives the same pointer as GetDashes(x).
		return (OdGiDgLinetypeDash*)((byte*)a + 16);
	}

	internal unsafe static asi.Buffer* GetBuffer(asi* a)
	{
		return (asi.Buffer*)(*(byte**)a - 16);
	}

	internal unsafe static OdGiDgLinetypeDash* GetDashes(asi* a)
	{
		return *(OdGiDgLinetypeDash**)a;
	}

	/// <summary>
	/// Dash objects need no per-element teardown here, so releasing a dash array only involves its
	/// buffer header.
	/// </summary>
	internal unsafe static void Destroy(OdGiDgLinetypeDash* objects, uint numObjects)
	{
	}

	/// <summary>
	/// These getters return the first pointer-sized field of the wrapper unchanged. They neither
	/// check for null nor touch any reference count.
	/// </summary>
	internal unsafe static OdGiMaterialTexture* GetData(atg* a)
	{
		return *(OdGiMaterialTexture**)a;
	}

	internal unsafe static OdGiVariant* GetData(amz* a)
	{
		return *(OdGiVariant**)a;
	}

	internal unsafe static OdString* GetStrings(xu* a)
	{
		return *(OdString**)a;
	}

	internal unsafe static OdDbDatabase* GetDatabase(tt* a)
	{
		return *(OdDbDatabase**)a;
	}

	internal unsafe static OdRxModule* GetModule(auk* a)
	{
		return *(OdRxModule**)a;
	}

	internal unsafe static void Destroy(azc* a)
	{
	}

	internal unsafe static OdRxDictionary* GetDictionary(os* a)
	{
		return *(OdRxDictionary**)a;
	}

	internal unsafe static OdStreamBuf* GetStreamBuf(axg* a)
	{
		return *(OdStreamBuf**)a;
	}

	internal unsafe static fq.Buffer* GetBuffer(fq* a)
	{
		return (fq.Buffer*)(*(byte**)a - 16);
	}

	internal unsafe static OdRxObjectPtr* GetObjects(fq* a)
	{
		return *(OdRxObjectPtr**)a;
	}

	internal unsafe static void Destroy(std.zd._Bxty* a)
	{
	}

	internal unsafe static std.zb* SelectForCopy(std.zb* a, std.zb* b, std._Nil nil)
	{
		// The copy source is always b; a and nil are ignored.
		return b;
	}

	internal unsafe static uint* GetSize(std.zf* a)
	{
		// In this string layout the length is at offset 16 and the capacity at 20. The character
		// storage starts at offset 0, which is why the storage and value getters return a itself.
		return (uint*)((byte*)a + 16);
	}

	internal unsafe static std.zb* GetAllocator(std.zf* a)
	{
		return (std.zb*)a;
	}

	internal unsafe static std.zb* GetAllocatorBase(std.zf* a)
	{
		return (std.zb*)a;
	}

	internal unsafe static void Destroy(OdGiDgLinetypeDash* pObject)
	{
	}

	internal unsafe static std.zb* GetAllocator(std.ze* a)
	{
		return (std.zb*)a;
	}

	internal unsafe static std.zb* GetAllocatorBase(std.ze* a)
	{
		return (std.zb*)a;
	}

	internal unsafe static std.za* CopyAllocator(std.za* a, std.za* _Al)
	{
		return a;
	}

	internal unsafe static void Deallocate(std.zb* a, sbyte* _Ptr, uint _Count)
	{
		// The element size passed on is 1, so _Count is a byte count.
		DeallocateBlock((void*)_Ptr, _Count, 1u);
	}

	internal unsafe static uint* GetCapacity(std.zf* a)
	{
		return (uint*)((byte*)a + 20);
	}

	internal unsafe static uint* GetSizeField(std.zf* a)
	{
		return (uint*)((byte*)a + 16);
	}

	internal unsafe static std.zd._Bxty* GetStorage(std.zf* a)
	{
		return (std.zd._Bxty*)a;
	}

	internal unsafe static std.zd* GetStringValue(std.zf* a)
	{
		return (std.zd*)a;
	}

	internal unsafe static std.zd* GetStringValueBase(std.zf* a)
	{
		return (std.zd*)a;
	}

	internal unsafe static uint ClampSuffixSize(std.oh* a, uint _Off, uint _Size)
	{
		// Bytes available after the offset are the length at offset 16 minus _Off. For example,
		// length 10 and _Off 4 give 6; _Size 100 returns 6, while _Size 3 returns 3. The
		// subtraction is unsigned, so an _Off larger than the length wraps around and returns
		// _Size unchanged.
		uint num = *(uint*)((byte*)a + 16) - _Off;
		uint num2;
		if (_Size > num)
		{
			num2 = num;
		}
		else
		{
			num2 = _Size;
		}
		return num2;
	}

	internal unsafe static std.zd* GetStringValue(std.ze* a)
	{
		return (std.zd*)a;
	}

	internal unsafe static std.zd* GetStringValueBase(std.ze* a)
	{
		return (std.zd*)a;
	}

	internal unsafe static uint GetMaxSize(std.oh* a)
	{
		// A fixed constant is returned; a is never read.
		return 4294967294u;
	}

	[SpecialName]
	internal unsafe static std.uf* Assign(std.uf* a, std.uf* source)
	{
		// Assigning these types copies no bytes and just returns a.
		return a;
	}

	internal unsafe static void Deallocate(std.za* a, sbyte* _Ptr, uint _Count)
	{
		DeallocateBlock((void*)_Ptr, _Count, 1u);
	}

	[SpecialName]
	internal unsafe static std.za* Assign(std.za* a, std.za* source)
	{
		return a;
	}

	/// <summary>
	/// Copies the five scalar fields at offsets 0, 8, 16, 24 and 32 one at a time; bytes between
	/// them are not copied. The array pointer at offset 40 is shared, and its header, 16 bytes
	/// before the data, is passed to UpdateBufferRef.
	/// </summary>
	[SpecialName]
	internal unsafe static OdGiDgLinetypeItem* Assign(OdGiDgLinetypeItem* a, OdGiDgLinetypeItem* source)
	{
		*(int*)a = *(int*)source;
		*(double*)((byte*)a + 8) = *(double*)((byte*)source + 8);
		*(double*)((byte*)a + 16) = *(double*)((byte*)source + 16);
		*(int*)((byte*)a + 24) = *(int*)((byte*)source + 24);
		*(double*)((byte*)a + 32) = *(double*)((byte*)source + 32);
		byte** ptr = (byte**)((byte*)a + 40);
		byte* data = *(byte**)((byte*)source + 40);
		*ptr = data;
		UpdateBufferRef((OdRefCounter*)(data - 16));
		return a;
	}

	[SpecialName]
	internal unsafe static asi* Assign(asi* a, asi* source)
	{
		byte* data = *(byte**)source;
		*(byte**)a = data;
		UpdateBufferRef((OdRefCounter*)(data - 16));
		return a;
	}

	internal unsafe static azt* GetRightNode(azt* a)
	{
		// In this node layout the left child pointer is at offset 4 and the right at offset 8.
		// CopyNode below follows the same offsets.
		return *(azt**)((byte*)a + 8);
	}

	internal unsafe static azt* GetLeftNode(azt* a)
	{
		return *(azt**)((byte*)a + 4);
	}

	internal unsafe static uint MaxSize(std.zb* a, std._Nil nil)
	{
		return uint.MaxValue;
	}

	internal unsafe static sbyte* Allocate(std.zb* a, uint _Count)
	{
		// Requests _Count one-byte elements, so the count is in bytes, as in the matching
		// Deallocate.
		return (sbyte*)AllocateBlock(_Count, 1u, true);
	}

	internal unsafe static uint TraitsMaxSize(std.za* _Al)
	{
		return uint.MaxValue;
	}

	internal unsafe static sbyte* Allocate(std.za* a, uint _Count)
	{
		return (sbyte*)AllocateBlock(_Count, 1u, true);
	}

	internal unsafe static uint MaxSize(std.za* a)
	{
		return uint.MaxValue;
	}

	/// <summary>
	/// Each Begin overload ignores the category name, keeps no state and returns a.
	/// </summary>
	internal unsafe static ATL.bas* Begin(ATL.bas* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bau* Begin(ATL.bau* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.baw* Begin(ATL.baw* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bay* Begin(ATL.bay* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bba* Begin(ATL.bba* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbc* Begin(ATL.bbc* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbe* Begin(ATL.bbe* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbg* Begin(ATL.bbg* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbi* Begin(ATL.bbi* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbk* Begin(ATL.bbk* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbm* Begin(ATL.bbm* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbo* Begin(ATL.bbo* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbq* Begin(ATL.bbq* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbs* Begin(ATL.bbs* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbu* Begin(ATL.bbu* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bbw* Begin(ATL.bbw* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bby* Begin(ATL.bby* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bca* Begin(ATL.bca* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bcc* Begin(ATL.bcc* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bce* Begin(ATL.bce* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bcg* Begin(ATL.bcg* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bci* Begin(ATL.bci* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static ATL.bck* Begin(ATL.bck* a, char* pszCategoryName)
	{
		return a;
	}

	internal unsafe static void DestroyImageList(ATL.awz* a)
	{
		// Destroying the list delegates to RemoveAllImages, leaving the buffer freed and all three
		// fields zero.
		RemoveAllImages(a);
	}

	internal unsafe static int* Max(int* a, int* b)
	{
		int* result;
		// On a tie the first pointer is returned: with *a and *b both 5, the result is a.
		if (*a >= *b)
		{
			result = a;
		}
		else
		{
			result = b;
		}
		return result;
	}

	internal unsafe static void Swap(uint** _Left, uint** _Right)
	{
		uint* ptr = *_Left;
		*_Left = *_Right;
		*_Right = ptr;
	}

	internal unsafe static void Swap(uint* _Left, uint* _Right)
	{
		uint num = *_Left;
		*_Left = *_Right;
		*_Right = num;
	}

	internal unsafe static void Swap(bool* _Left, bool* _Right)
	{
		// The left value is read as a raw byte, so any nonzero byte becomes true when it is
		// written into *_Right.
		bool flag = *(byte*)_Left != 0;
		*(byte*)_Left = *(byte*)_Right;
		*_Right = flag;
	}

	internal unsafe static std.zb* Move(std.zb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.zb* ConvertAllocator(std.zb* a, std.za* _Right)
	{
		return a;
	}

	internal unsafe static sbyte** Unfancy(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyPointer(std.zb* a, sbyte** _Ptr)
	{
	}

	internal unsafe static sbyte* Unfancy(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void ConstructPointer(std.zb* a, sbyte** _Ptr, sbyte** b)
	{
		// A null destination is skipped silently. Otherwise the pointer value in *b is copied into
		// *_Ptr.
		if (_Ptr != null)
		{
			*_Ptr = *b;
		}
	}

	internal unsafe static void* DeleteVariant(QVariant* a, uint flags)
	{
		// The contents are always destroyed. Bit 0 of flags then decides whether the 16-byte block
		// is freed as well. With flags 1 both happen, with flags 0 only destruction, and a is
		// returned in either case.
		DestroyVariant(a);
		if ((flags & 1u) != 0u)
		{
			delete((void*)a, 16u);
		}
		return (void*)a;
	}

	internal unsafe static ayz* GetSharedNull()
	{
		return (ayz*)GetSharedNullData();
	}

	internal static int GetPayloadAlignment()
	{
		// Payload alignment is a fixed 8 bytes.
		return 8;
	}

	[SpecialName]
	internal unsafe static avo.const_iterator* Assign(avo.const_iterator* a, avo.const_iterator* o)
	{
		*(int*)a = *(int*)o;
		return a;
	}

	[SpecialName]
	internal unsafe static afw.const_iterator* Assign(afw.const_iterator* a, afw.const_iterator* o)
	{
		*(int*)a = *(int*)o;
		return a;
	}

	[SpecialName]
	internal unsafe static amj.const_iterator* Assign(amj.const_iterator* a, amj.const_iterator* o)
	{
		*(int*)a = *(int*)o;
		return a;
	}

	internal unsafe static std.zd._Bxty* GetPointer(std.zd._Bxty* a)
	{
		return a;
	}

	/// <summary>
	/// Makes a deep copy of the subtree owned by d. A new node gets the key at offset 12 and the
	/// value at offset 16, then the colour, then a copy of the left child and finally of the right
	/// child. Each child's parent is set to the new node, and missing children become null links.
	/// The returned root's parent is not set here, and recursion depth equals the subtree height.
	/// </summary>
	internal unsafe static azt* CopyNode(azt* a, ayz* d)
	{
		azt* ptr = CreateNode(d, (QString*)((byte*)a + 12), (QVariant*)((byte*)a + 16), null, false);
		SetNodeColor((QMapNodeBase*)ptr, GetNodeColor((QMapNodeBase*)a));
		azt* left = *(azt**)((byte*)a + 4);
		if (left != null)
		{
			azt* ptr2 = CopyNode(left, d);
			*(azt**)((byte*)ptr + 4) = ptr2;
			SetNodeParent((QMapNodeBase*)ptr2, (QMapNodeBase*)ptr);
		}
		else
		{
			*(azt**)((byte*)ptr + 4) = null;
		}
		azt* right = *(azt**)((byte*)a + 8);
		if (right != null)
		{
			azt* ptr3 = CopyNode(right, d);
			*(azt**)((byte*)ptr + 8) = ptr3;
			SetNodeParent((QMapNodeBase*)ptr3, (QMapNodeBase*)ptr);
		}
		else
		{
			*(azt**)((byte*)ptr + 8) = null;
		}
		return ptr;
	}

	internal unsafe static uint** Move(uint** _Arg)
	{
		return _Arg;
	}

	internal unsafe static uint* Move(uint* _Arg)
	{
		return _Arg;
	}

	internal unsafe static bool* Move(bool* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.zb* Forward(std.zb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.za* Forward(std.za* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsDestroyPointer(std.za* _Al, sbyte** _Ptr)
	{
	}

	internal unsafe static sbyte** Forward(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsConstructPointer(std.za* _Al, sbyte** _Ptr, sbyte** a)
	{
		if (_Ptr != null)
		{
			*_Ptr = *a;
		}
	}

	internal unsafe static bdm* ToNode(QHashData.Node* node)
	{
		return (bdm*)node;
	}

	internal unsafe static std.zb* Assign(std.zb* a, std.zb* _Right)
	{
		return a;
	}

	[SpecialName]
	internal unsafe static std.bad* Assign(std.bad* a, std.bad* source)
	{
		return a;
	}

	internal unsafe static void DestroyPointer(std.za* a, sbyte** _Ptr)
	{
	}

	internal unsafe static void ConstructPointer(std.za* a, sbyte** _Ptr, sbyte** b)
	{
		if (_Ptr != null)
		{
			*_Ptr = *b;
		}
	}

	internal unsafe static void Destroy(CFxMgdUIContext* a)
	{
	}

	internal unsafe static CFxMgdUIContext* GetInstance()
	{
		// The first call allocates 20 bytes and constructs the context. If ConstructUIContext
		// throws, flag stays false and the finally block deletes the raw block, and the field
		// stays null so a later call tries again. If @new returns null, null is stored and
		// returned.
		if (uiContextInstance == null)
		{
			CFxMgdUIContext* ptr = (CFxMgdUIContext*)@new(20u);
			bool flag = false;
			CFxMgdUIContext* result;
			try
			{
				if (ptr != null)
				{
					result = ConstructUIContext(ptr);
				}
				else
				{
					result = null;
				}
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					delete((void*)ptr, 20u);
				}
			}
			uiContextInstance = result;
		}
		return uiContextInstance;
	}

	internal unsafe static std.bnr* Dereference(std.bnq* a)
	{
		// The iterator holds a node pointer, and the node's value begins 16 bytes into the node.
		return (std.bnr*)(*(byte**)a + 16);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEquals(std.bno* a, std.bno* _Right)
	{
		// Iterators are equal when their first four bytes, the node pointer, match.
		return *(int*)a != *(int*)_Right;
	}

	internal unsafe static std.bnq* GetEnd(std.bns* a, std.bnq* b)
	{
		*(int*)b = *(int*)a;
		return b;
	}

	/// <summary>
	/// Head and size are zeroed before BuyHeadNode runs, so it sees defined fields. The head it
	/// returns then replaces the zero at offset 0.
	/// </summary>
	internal unsafe static std.bnp* ConstructMap(std.bnp* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(std.bnv**)a = BuyHeadNode((std.bny*)a);
		return a;
	}

	internal unsafe static std.bnr* Unfancy(std.bnr* _Val)
	{
		return _Val;
	}

	internal unsafe static std.bnv* GetNode(std.bnu* a)
	{
		return *(std.bnv**)a;
	}

	internal unsafe static std.bnr* GetValuePointer(std.bnq* a)
	{
		return (std.bnr*)(*(byte**)a + 16);
	}

	internal unsafe static std.bnq* ConstructIterator(std.bnq* a, std.bnv* _Pnode, std.bnw* _Plist)
	{
		*(std.bnv**)a = _Pnode;
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreEqual(std.bno* a, std.bno* _Right)
	{
		return *(int*)a == *(int*)_Right;
	}

	internal unsafe static std.bno* Increment(std.bno* a)
	{
		// The step is done by MoveToNext on the same memory, reinterpreted as the base iterator
		// type.
		MoveToNext((std.bnu*)a);
		return a;
	}

	internal unsafe static void Deallocate(std.bnx* a, std.bnv* _Ptr, uint _Count)
	{
		// The element size 24 matches the node layout: links at 0, 4 and 8, colour at 12, nil flag
		// at 13 and value from 16.
		DeallocateBlock((void*)_Ptr, _Count, 24u);
	}

	internal unsafe static uint* GetSize(std.bny* a)
	{
		// The tree storage holds the head pointer at offset 0 and the element count at offset 4.
		return (uint*)((byte*)a + 4);
	}

	internal unsafe static std.bnv** GetHead(std.bny* a)
	{
		return (std.bnv**)a;
	}

	internal unsafe static std.bnw* GetScalar(std.bny* a)
	{
		return (std.bnw*)a;
	}

	internal unsafe static std.bnx* GetAllocator(std.bny* a)
	{
		return (std.bnx*)a;
	}

	internal unsafe static std.bnz* GetComparer(std.bny* a)
	{
		return (std.bnz*)a;
	}

	internal unsafe static void FreeHead(std.bny* a)
	{
		// Frees one 24-byte node at the head address. The head field itself is not cleared.
		DeallocateBlock(*(void**)a, 1u, 24u);
	}

	internal unsafe static std.bnr* GetNodeValue(std.bnv* _Pnode)
	{
		return (std.bnr*)((byte*)_Pnode + 16);
	}

	internal unsafe static std.bnv** GetRight(std.bnv* _Pnode)
	{
		return (std.bnv**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.bnv** GetParent(std.bnv* _Pnode)
	{
		return (std.bnv**)((byte*)_Pnode + 4);
	}

	internal unsafe static std.bnv** GetLeft(std.bnv* _Pnode)
	{
		return (std.bnv**)_Pnode;
	}

	internal unsafe static sbyte* GetIsNil(std.bnv* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 13);
	}

	internal unsafe static sbyte* GetColor(std.bnv* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 12);
	}

	internal unsafe static CFxString* GetKey(std.bns* a, std.bnv* _Pnode)
	{
		// The key is at the start of the node value, so its address is node plus 16.
		return (CFxString*)((byte*)_Pnode + 16);
	}

	/// <summary>
	/// Root, rightmost and leftmost are all reached through the head node. The root is the head's
	/// parent link at offset 4, the rightmost node its right link at 8, and the leftmost node its
	/// left link at 0.
	/// </summary>
	internal unsafe static std.bnv** GetRootPointer(std.bns* a)
	{
		return (std.bnv**)(*(byte**)a + 4);
	}

	internal unsafe static std.bnv** GetRightmostPointer(std.bns* a)
	{
		return (std.bnv**)(*(byte**)a + 8);
	}

	internal unsafe static std.bnv** GetLeftmostPointer(std.bns* a)
	{
		return *(std.bnv***)a;
	}

	internal unsafe static std.bnq* LowerBound(std.bns* a, std.bnq* b, CFxString* _Keyval)
	{
		*(std.bnv**)b = LowerBoundNode(a, _Keyval);
		return b;
	}

	internal unsafe static std.bns* ConstructTree(std.bns* a, std.bnz* _Parg)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(std.bnv**)a = BuyHeadNode((std.bny*)a);
		return a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Less(std.bnz* a, CFxString* _Left, CFxString* _Right)
	{
		// This is a strict ordering: keys that compare equal are not less in either direction,
		// which is how the tree treats them as equivalent.
		return CompareStrings(_Left, _Right) < 0;
	}

	internal unsafe static std.bob* GetPair(std.boa* a)
	{
		return (std.bob*)a;
	}

	internal unsafe static std.bnz* GetComparer(std.boa* a)
	{
		return (std.bnz*)a;
	}

	internal unsafe static std.bnw* GetScalar(std.bob* a)
	{
		return (std.bnw*)a;
	}

	internal unsafe static std.bnx* GetAllocator(std.bob* a)
	{
		return (std.bnx*)a;
	}

	internal unsafe static std.bnr* GetValuePointer(std.bno* a)
	{
		return (std.bnr*)(*(byte**)a + 16);
	}

	internal unsafe static std.bno* ConstructIterator(std.bno* a, std.bnv* _Pnode, std.bnw* _Plist)
	{
		*(std.bnv**)a = _Pnode;
		return a;
	}

	internal unsafe static std.bnr* GetNodeValueField(std.bnv* _Pnode)
	{
		return (std.bnr*)((byte*)_Pnode + 16);
	}

	internal unsafe static std.bnv** GetRightField(std.bnv* _Pnode)
	{
		return (std.bnv**)((byte*)_Pnode + 8);
	}

	internal unsafe static std.bnv** GetParentField(std.bnv* _Pnode)
	{
		return (std.bnv**)((byte*)_Pnode + 4);
	}

	internal unsafe static std.bnv** GetLeftField(std.bnv* _Pnode)
	{
		return (std.bnv**)_Pnode;
	}

	internal unsafe static sbyte* GetIsNilField(std.bnv* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 13);
	}

	internal unsafe static sbyte* GetColorField(std.bnv* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 12);
	}

	internal unsafe static void Deallocate(std.boc* a, std.bnv* _Ptr, uint _Count)
	{
		DeallocateBlock((void*)_Ptr, _Count, 24u);
	}

	internal unsafe static std.bnv** GetHeadField(std.bny* a)
	{
		return (std.bnv**)a;
	}

	internal unsafe static void FreeNode(std.bny* a, std.bnv* _Pnode)
	{
		// Frees exactly one 24-byte node.
		DeallocateBlock((void*)_Pnode, 1u, 24u);
	}

	internal unsafe static std.bny* ConstructNodeStorage(std.bny* a, std.bnz* _Parg)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		*(std.bnv**)a = BuyHeadNode(a);
		return a;
	}

	internal unsafe static CFxString* GetKey(std.bns* a, std.bnr* _Val)
	{
		return (CFxString*)_Val;
	}

	internal unsafe static std.bnu* ConstructIterator(std.bnu* a, std.bnv* _Pnode, std.bnw* _Plist)
	{
		*(std.bnv**)a = _Pnode;
		return a;
	}

	internal unsafe static std.bnw* GetScalarBase(std.bny* a)
	{
		return (std.bnw*)a;
	}

	internal unsafe static void ResetHead(std.bny* a)
	{
		*(std.bnv**)a = BuyHeadNode(a);
	}

	internal unsafe static std.bob* GetPairBase(std.boa* a)
	{
		return (std.bob*)a;
	}

	internal unsafe static std.bnw* GetScalarBase(std.bob* a)
	{
		return (std.bnw*)a;
	}

	internal unsafe static std.bnv* Allocate(std.bnx* a, uint _Count)
	{
		return (std.bnv*)AllocateBlock(_Count, 24u, true);
	}

	internal unsafe static std.bnv* Allocate(std.boc* a, uint _Count)
	{
		return (std.bnv*)AllocateBlock(_Count, 24u, true);
	}

	internal unsafe static std.bnr* Move(std.bnr* _Val)
	{
		return _Val;
	}

	internal unsafe static std.bod* Emplace(std.bnp* a, std.bod* b, CFxString* _Keyval)
	{
		// EmplaceKey writes its result into b, which is then returned.
		EmplaceKey(a, b, _Keyval);
		return b;
	}

	internal unsafe static std.bnv** Unfancy(std.bnv** _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyNodePointer(std.bnx* a, std.bnv** _Ptr)
	{
	}

	/// <summary>
	/// Zeroes the head and size fields; _Val1 and the tags are not read.
	/// </summary>
	internal unsafe static std.boa* ConstructComparePair(std.boa* a, std._One_then_variadic_args_t tag, std.bnz* _Val1, std._Zero_then_variadic_args_t* zeroTag)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		return a;
	}

	internal unsafe static CFxString* ExtractKey(std.bnr* _Val)
	{
		return (CFxString*)_Val;
	}

	internal unsafe static void ConstructNodePointer(std.bnx* a, std.bnv** _Ptr, std.bnv** b)
	{
		if (_Ptr != null)
		{
			*_Ptr = *b;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Less(std.bns* a, CFxString* _Left, CFxString* _Right)
	{
		return CompareStrings(_Left, _Right) < 0;
	}

	internal unsafe static std.bnz* GetComparerBase(std.bny* a)
	{
		return (std.bnz*)a;
	}

	internal unsafe static std.bnz* GetComparerBase(std.boa* a)
	{
		return (std.bnz*)a;
	}

	internal unsafe static void TraitsDestroyNodePointer(std.boc* _Al, std.bnv** _Ptr)
	{
	}

	internal unsafe static std.bnz* Forward(std.bnz* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bob* ConstructScalarPair(std.bob* a, std._Zero_then_variadic_args_t tag)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		return a;
	}

	internal unsafe static std.bnv** Forward(std.bnv** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsConstructNodePointer(std.boc* _Al, std.bnv** _Ptr, std.bnv** a)
	{
		if (_Ptr != null)
		{
			*_Ptr = *a;
		}
	}

	internal unsafe static std.bnw* ConstructScalar(std.bnw* a)
	{
		*(int*)a = 0;
		*(int*)((byte*)a + 4) = 0;
		return a;
	}

	internal unsafe static std.bnx* ConstructAllocator(std.bnx* a)
	{
		return a;
	}

	internal unsafe static std.boc* ConstructAllocator(std.boc* a)
	{
		return a;
	}

	internal unsafe static CFxString* Forward(CFxString* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bog* ConstructTuple(std.bog* a, CFxString* b)
	{
		*(CFxString**)a = b;
		return a;
	}

	internal unsafe static std.bnq* TryEmplace(std.bns* a, std.bnq* b, std.bno _Where, std.piecewise_construct_t* pieceTag, std.bog* keyArgs, std.tc* valueArgs)
	{
		// BuyNode allocates and constructs the node from the key and value arguments. InsertNode
		// then links it at the hint _Where, given the value at node plus 16, and writes the result
		// iterator into b.
		std.bnv* ptr = BuyNode((std.bny*)a, pieceTag, keyArgs, valueArgs);
		InsertNode(a, b, _Where, (std.bnr*)((byte*)ptr + 16), ptr);
		return b;
	}

	internal unsafe static void DestroyNodePointer(std.boc* a, std.bnv** _Ptr)
	{
	}

	internal unsafe static void ConstructNodePointer(std.boc* a, std.bnv** _Ptr, std.bnv** b)
	{
		if (_Ptr != null)
		{
			*_Ptr = *b;
		}
	}

	internal unsafe static std.bog* ForwardAsTuple(std.bog* a, CFxString* _This_arg)
	{
		*(CFxString**)a = _This_arg;
		return a;
	}

	internal unsafe static std.bog* Move(std.bog* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bnq* Move(std.bnq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bnq* Forward(std.bnq* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bno* Decrement(std.bno* a)
	{
		// Decrement works the same way through MoveToPrevious on the base iterator type.
		MoveToPrevious((std.bnu*)a);
		return a;
	}

	internal unsafe static std.bno* ConstructIterator(std.bno* a)
	{
		*(int*)a = 0;
		return a;
	}

	internal unsafe static void FreeNodeMemory(std.bny* a, std.bnv* _Pnode)
	{
		DeallocateBlock((void*)_Pnode, 1u, 24u);
	}

	internal unsafe static uint GetCount(std.bns* a)
	{
		// The element count is read from offset 4.
		return *(uint*)((byte*)a + 4);
	}

	internal unsafe static std.bnu* ConstructIterator(std.bnu* a)
	{
		*(int*)a = 0;
		return a;
	}

	internal unsafe static uint* GetSizeField(std.bny* a)
	{
		return (uint*)((byte*)a + 4);
	}

	internal unsafe static std.boh* ConstructTuple(std.boh* a, CFxString* _Arg)
	{
		*(CFxString**)a = _Arg;
		return a;
	}

	internal unsafe static std.bnr* Forward(std.bnr* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.bnq* Decrement(std.bnq* a)
	{
		MoveToPrevious((std.bnu*)a);
		return a;
	}

	internal unsafe static uint MaxSize(std.bns* a)
	{
		// All the node MaxSize overloads return the same fixed constant without reading their
		// argument.
		return 178956970u;
	}

	internal unsafe static uint MaxSize(std.bnx* a, std._Nil nil)
	{
		return 178956970u;
	}

	internal unsafe static std.bnx* GetAllocatorBase(std.bny* a)
	{
		return (std.bnx*)a;
	}

	internal unsafe static std.bnx* GetAllocatorBase(std.bob* a)
	{
		return (std.bnx*)a;
	}

	internal unsafe static uint TraitsMaxSize(std.boc* _Al)
	{
		return 178956970u;
	}

	internal unsafe static uint MaxSize(std.boc* a)
	{
		return 178956970u;
	}

	internal unsafe static std.bnv* ExtractNode(std.bns* a, std.bnv* _Node, std.bnr* unused)
	{
		// The node is returned as given; no links are changed here.
		return _Node;
	}

	internal unsafe static std.bog* Forward(std.bog* _Arg)
	{
		return _Arg;
	}

	internal unsafe static CFxString* GetTupleItem(std.bog* _Tuple)
	{
		// The tuple holds a single CFxString pointer at offset 0, as written by ConstructTuple and
		// ForwardAsTuple.
		return *(CFxString**)_Tuple;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool Less(CFxString* s1, CFxString* s2)
	{
		// Uses the same CompareStrings-below-zero rule as the tree comparers, so standalone
		// comparisons order keys the same way the tree does.
		return CompareStrings(s1, s2) < 0;
	}
}
