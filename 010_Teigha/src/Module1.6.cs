/*
 * Low-level helpers that work on raw native memory for drawing-database, Qt, ATL and
 * standard-library types, reading and writing fields at fixed byte offsets. Pointers are read and
 * written as 32-bit ints, so every offset assumes 4-byte pointers. The OdDbHandle routines copy,
 * move, fill and heap-order 64-bit handle values, with fop and fow together restoring a max-heap
 * under unsigned comparison. The array-buffer helpers convert between a data pointer and a header
 * 16 bytes below it. The ATL helpers move or detach handles by zeroing the source, and most
 * pointer setters zero their slot before passing the object pointer to another routine.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Equality looks only at the first 32-bit word of each value, the same word that fht fills
	/// from _Parg.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fhs(std.aeq* self, std.aeq* _Right)
	{
		return *(int*)self == *(int*)_Right;
	}

	internal static unsafe std.aeq* fht(std.aeq* self, OdRxClass** _Parg, std._Container_base0* _Pvector)
	{
		*(int*)self = (int)_Parg;
		return self;
	}

	/// <summary>
	/// Returns the address of the second 32-bit word, at offset 4, while fhv returns the first word
	/// at offset 0.
	/// </summary>
	internal static unsafe OdRxClass*** fhu(std.agd* self)
	{
		return (OdRxClass***)((nint)self + 4);
	}

	internal static unsafe OdRxClass*** fhv(std.agd* self)
	{
		return (OdRxClass***)self;
	}

	internal static unsafe std.age* fhw(std.agd* self)
	{
		return (std.age*)self;
	}

	/// <summary>
	/// Clears the flag byte at offset 0 only when it is set; the double at offset 8 is left in
	/// place.
	/// </summary>
	internal static unsafe void fhx(boost.optional_detail.aew* self)
	{
		if (*(byte*)self != 0)
		{
			*(sbyte*)self = 0;
		}
	}

	/// <summary>
	/// Assignment for the flag-plus-double layout: the target flag is cleared first, and the double
	/// at offset 8 is copied, with the flag set back to 1, only when rhs's flag is set. An empty
	/// rhs therefore leaves self empty. Example: rhs with flag 1 and value 2.5 gives self flag 1
	/// and value 2.5.
	/// </summary>
	[SpecialName]
	internal static unsafe boost.optional_detail.aew* fhy(boost.optional_detail.aew* self, boost.optional_detail.aew* rhs)
	{
		*(sbyte*)self = 0;
		if (*(byte*)rhs != 0)
		{
			boost.optional_detail.aew* storage = (boost.optional_detail.aew*)((nint)self + 8);
			if (storage != null)
			{
				*(double*)storage = *(double*)((nint)rhs + 8);
			}
			*(sbyte*)self = 1;
		}
		return self;
	}

	/// <summary>
	/// This accessor and the three after it reinterpret the holder's first 32-bit word as the
	/// object pointer.
	/// </summary>
	internal static unsafe OdGiHLRemover* fhz(afa* self)
	{
		return (OdGiHLRemover*)(*(int*)self);
	}

	internal static unsafe OdGiPerspectivePreprocessor* fib(afb* self)
	{
		return (OdGiPerspectivePreprocessor*)(*(int*)self);
	}

	internal static unsafe OdGiFill* fid(aec* self)
	{
		return (OdGiFill*)(*(int*)self);
	}

	internal static unsafe OdGiOrthoClipper* fif(afr* self)
	{
		return (OdGiOrthoClipper*)(*(int*)self);
	}

	internal static unsafe OdDbObjectId* fih(fp* obj)
	{
		return fit(obj);
	}

	internal static unsafe OdDbObjectId* fii(fp* obj)
	{
		return gzf(obj);
	}

	/// <summary>
	/// Steps the iterator back by one 4-byte slot, so a stored value of 0x1008 becomes 0x1004.
	/// </summary>
	internal static unsafe afw.iterator* fij(afw.iterator* self)
	{
		*(int*)self = *(int*)self - 4;
		return self;
	}

	internal static unsafe QString* fik(afw.iterator* self)
	{
		return (QString*)(*(int*)self);
	}

	/// <summary>
	/// fiw runs on the list first, and the value from gjt is read only after that call and stored
	/// as the iterator's slot pointer.
	/// </summary>
	internal static unsafe afw.iterator* fil(afw* self, afw.iterator* result)
	{
		fiw(self);
		*(int*)result = (int)gjt((QListData*)self);
		return result;
	}

	internal static unsafe std.age* fim(std.agx* self)
	{
		return (std.age*)self;
	}

	internal static unsafe void fin(std.aeq* self, std.aeq* other)
	{
	}

	internal static unsafe void fio(boost.optional_detail.aew* self)
	{
		*(sbyte*)self = 0;
	}

	/// <summary>
	/// The stored double lives 8 bytes past the flag byte, the same offset that fhy and fiq write.
	/// </summary>
	internal static unsafe double* fip(boost.optional_detail.aew* self)
	{
		return (double*)((nint)self + 8);
	}

	/// <summary>
	/// The value is written before the flag is set, so the flag becomes 1 only once the storage
	/// holds the new value.
	/// </summary>
	internal static unsafe void fiq(boost.optional_detail.aew* self, double* val)
	{
		boost.optional_detail.aew* storage = (boost.optional_detail.aew*)((nint)self + 8);
		if (storage != null)
		{
			*(double*)storage = *val;
		}
		*(sbyte*)self = 1;
	}

	/// <summary>
	/// Reports the flag byte that fhy, fiq, fio and fhx maintain.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fir(boost.optional_detail.aew* self)
	{
		return *(byte*)self != 0;
	}

	internal static unsafe afw.iterator* fiv(afw.iterator* self, afw.Node* n)
	{
		*(int*)self = (int)n;
		return self;
	}

	/// <summary>
	/// This accessor and the five after it return the start of the object itself, typed either as a
	/// double pointer or as an untyped pointer.
	/// </summary>
	internal static unsafe double* fix(boost.optional_detail.ahu* self)
	{
		return (double*)self;
	}

	internal static unsafe double* gzg(boost.optional_detail.ahu* self)
	{
		return (double*)self;
	}

	internal static unsafe void* fiy(boost.optional_detail.ahu* self)
	{
		return (void*)self;
	}

	internal static unsafe double* fja(boost.optional_detail.ahu* self)
	{
		return (double*)self;
	}

	internal static unsafe double* gzi(boost.optional_detail.ahu* self)
	{
		return (double*)self;
	}

	internal static unsafe void* gzh(boost.optional_detail.ahu* self)
	{
		return (void*)self;
	}

	internal static unsafe OdGsView* fjc(agn* self)
	{
		return (OdGsView*)(*(int*)self);
	}

	/// <summary>
	/// Zeroes three consecutive 32-bit words at offsets 0, 4 and 8, leaving all three pointers
	/// null.
	/// </summary>
	internal static unsafe std.aaw* fje(std.aaw* self, std._Zero_then_variadic_args_t tag)
	{
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return self;
	}

	internal static unsafe std.aau* emj(std.aau* self)
	{
		return self;
	}

	internal static unsafe std.aax* emk(std.aax* self)
	{
		return self;
	}

	/// <summary>
	/// Copies the data pointer from source into self, then passes the header that sits 16 bytes
	/// below that pointer to gmg.
	/// </summary>
	[SpecialName]
	internal static unsafe ya* fjm(ya* self, ya* source)
	{
		int data = *(int*)source;
		*(int*)self = data;
		gmg((OdRefCounter*)(data - 16));
		return self;
	}

	/// <summary>
	/// Yields true for any count other than 0 or 1, negative counts included. A count of 1 gives
	/// false, 2 gives true and -1 gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fjn(QtPrivate.RefCount* self)
	{
		int result;
		int count = *(int*)self;
		switch (count)
		{
		case 1:
		case 0:
			result = 0;
			break;
		default:
			result = 1;
			break;
		}
		return result != 0;
	}

	/// <summary>
	/// The node is reinterpreted in place as the QString it holds.
	/// </summary>
	internal static unsafe QString* fjp(afw.Node* node)
	{
		return (QString*)node;
	}

	internal static unsafe double* fjq(ya* self)
	{
		return (double*)(*(int*)self);
	}

	internal static unsafe void fjr(ya.Buffer* self)
	{
		gmg((OdRefCounter*)self);
	}

	internal static unsafe void fjt(ajo* self)
	{
	}

	/// <summary>
	/// Calls gmm on the string, then frees the 4-byte object only when bit 0 of flags is set. Flags
	/// 1 frees it and flags 0 does not, and self is returned in both cases.
	/// </summary>
	internal static unsafe void* fju(QString* self, uint flags)
	{
		gmm(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 4u);
		}
		return (void*)self;
	}

	/// <summary>
	/// Walks backward from to down to from in 4-byte steps and calls gmm on each slot; equal
	/// pointers do nothing. Example: from F and to F+12 visit F+8, then F+4, then F.
	/// </summary>
	internal static unsafe void fjv(afw* self, afw.Node* from, afw.Node* to)
	{
		if ((nint)from != (nint)to)
		{
			do
			{
				to = (afw.Node*)((nint)to - 4);
				gmm((QString*)to);
			}
			while ((nint)to != (nint)from);
		}
	}

	/// <summary>
	/// The node range comes from the begin index at offset 8 and the end index at offset 12 of d,
	/// with slots starting at offset 16. Begin 2 and end 5 give from d+24 and to d+36. The slots go
	/// through fjv before gjs receives d.
	/// </summary>
	internal static unsafe void fjw(afw* self, QListData.Data* d)
	{
		fjv(self, (afw.Node*)(*(int*)((nint)d + 8) * 4 + (nint)d + 16), (afw.Node*)(*(int*)((nint)d + 12) * 4 + (nint)d + 16));
		gjs(d);
	}

	internal static unsafe void fjy(QStringList* self)
	{
		fjx((afw*)self);
	}

	internal static unsafe OdGePoint2d* fjz(afu* self)
	{
		return (OdGePoint2d*)(*(int*)self);
	}

	/// <summary>
	/// Performs the same copy as fjm: the data pointer is taken from source, and the header 16
	/// bytes below it goes to gmg.
	/// </summary>
	[SpecialName]
	internal static unsafe afu* fka(afu* self, afu* source)
	{
		int data = *(int*)source;
		*(int*)self = data;
		gmg((OdRefCounter*)(data - 16));
		return self;
	}

	internal static unsafe void fkc(afu.Buffer* self)
	{
		gmg((OdRefCounter*)self);
	}

	internal static unsafe void fke(OdGePoint2d* objects, uint numObjects)
	{
	}

	/// <summary>
	/// Header and element data are 16 bytes apart. fkf adds 16 to a header, while fkh and fkn
	/// subtract 16 from a data pointer, so the two conversions round-trip.
	/// </summary>
	internal static unsafe OdGePoint2d* fkf(afu.Buffer* self)
	{
		return (OdGePoint2d*)((nint)self + 16);
	}

	internal static unsafe afu.Buffer* fkh(afu* self)
	{
		return (afu.Buffer*)(*(int*)self - 16);
	}

	internal static unsafe void fkk(double* objects, uint numObjects)
	{
	}

	/// <summary>
	/// Uses the same 16-byte header layout as fkf, for double elements.
	/// </summary>
	internal static unsafe double* fkl(ya.Buffer* self)
	{
		return (double*)((nint)self + 16);
	}

	internal static unsafe ya.Buffer* fkn(ya* self)
	{
		return (ya.Buffer*)(*(int*)self - 16);
	}

	/// <summary>
	/// Reads the render type from the 32-bit field at offset 212 of the model.
	/// </summary>
	internal static unsafe OdGsModel.RenderType fkv(OdGsBaseModel* self)
	{
		return (OdGsModel.RenderType)(*(int*)((nint)self + 212));
	}

	/// <summary>
	/// fkx and fkz both act on the counter embedded at offset 328 of the object.
	/// </summary>
	internal static unsafe int fkx(akc* self)
	{
		return gms((OdRefCounter*)((nint)self + 328));
	}

	internal static unsafe void fkz(akc* self)
	{
		gmg((OdRefCounter*)((nint)self + 328));
	}

	internal static unsafe OdDbViewportTableRecord* fla(ake* self)
	{
		return (OdDbViewportTableRecord*)(*(int*)self);
	}

	/// <summary>
	/// The slot is zeroed before fmq receives the raw object pointer read from pObject, so fmq
	/// starts from a null slot.
	/// </summary>
	internal static unsafe ake* fld(ake* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		fmq(self, *(int*)pObject);
		return self;
	}

	internal static unsafe CFxBitmapDevice* fle(akg* self)
	{
		return (CFxBitmapDevice*)(*(int*)self);
	}

	internal static unsafe CFxBitmapDevice* flf(akg* self)
	{
		return (CFxBitmapDevice*)(*(int*)self);
	}

	/// <summary>
	/// Follows the same pattern as fld, using fms: the slot is cleared first, then the pointer read
	/// from pObject is handed over. flj, eio, flq and flt repeat this with their own helpers.
	/// </summary>
	internal static unsafe akg* flh(akg* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		fms(self, *(int*)pObject);
		return self;
	}

	internal static unsafe OdDbViewport* fli(akh* self)
	{
		return (OdDbViewport*)(*(int*)self);
	}

	internal static unsafe akh* flj(akh* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		fph(self, *(int*)pObject);
		return self;
	}

	internal static unsafe OdDbSymbolTableIterator* flk(aki* self)
	{
		return (OdDbSymbolTableIterator*)(*(int*)self);
	}

	internal static unsafe xt* eio(xt* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		ein(self, *(int*)pObject);
		return self;
	}

	internal static unsafe OdGsBaseModel* flm(akd* self)
	{
		return (OdGsBaseModel*)(*(int*)self);
	}

	internal static unsafe CFxDatabase* fln(xv* self)
	{
		return (CFxDatabase*)(*(int*)self);
	}

	internal static unsafe OdDbBlockTableRecord* flo(ig* self)
	{
		return (OdDbBlockTableRecord*)(*(int*)self);
	}

	internal static unsafe ig* flq(ig* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		fmw(self, *(int*)pObject);
		return self;
	}

	internal static unsafe OdDbViewportTable* flr(abs* self)
	{
		return (OdDbViewportTable*)(*(int*)self);
	}

	internal static unsafe abs* flt(abs* self, OdBaseObjectPtr* pObject)
	{
		*(int*)self = 0;
		fmy(self, *(int*)pObject);
		return self;
	}

	internal static unsafe OdGiDrawable* flu(ik* self)
	{
		return (OdGiDrawable*)(*(int*)self);
	}

	/// <summary>
	/// Unlike fld, this does not clear the slot first; fmz receives self as it stands, together
	/// with the pointer held by pObject.
	/// </summary>
	internal static unsafe ik* flv(ik* self, ik* pObject)
	{
		fmz(self, *(int*)pObject);
		return self;
	}

	internal static unsafe im* fly(im* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// Passes the buffer header, 16 bytes below the data pointer, to fmi.
	/// </summary>
	internal static unsafe void flz(akk* self)
	{
		fmi(*(int*)self - 16);
	}

	internal static unsafe OdDbHandle* fmc(akk* self)
	{
		return fmg(self);
	}

	/// <summary>
	/// fng is called with the index before the address is computed. Each handle is 8 bytes, so
	/// index 3 yields the data pointer plus 24.
	/// </summary>
	internal static unsafe OdDbHandle* fmd(akk* self, uint arrayIndex)
	{
		fng(self, arrayIndex);
		return (OdDbHandle*)((int)(arrayIndex * 8u) + *(int*)self);
	}

	internal static unsafe void fmh(akk.Buffer* self)
	{
		gmg((OdRefCounter*)self);
	}

	internal static unsafe OdDbHandle* fmk(akk.Buffer* self)
	{
		return (OdDbHandle*)((nint)self + 16);
	}

	internal static unsafe void fmm(void* p)
	{
		odrxFree(p);
	}

	internal static unsafe OdDbSymbolTableIterator* fmt(aki* self)
	{
		return (OdDbSymbolTableIterator*)(*(int*)self);
	}

	/// <summary>
	/// Stores the pointer directly and makes no call, whatever value modifier holds.
	/// </summary>
	internal static unsafe akd* fmu(akd* self, OdGsBaseModel* pObject, OdRxObjMod modifier)
	{
		*(int*)self = (int)pObject;
		return self;
	}

	internal static unsafe akk.Buffer* fnb(akk* self)
	{
		return (akk.Buffer*)(*(int*)self - 16);
	}

	internal static unsafe OdDbHandle* fnc(akk* self)
	{
		return (OdDbHandle*)(*(int*)self);
	}

	internal static unsafe void fnj(akc* self)
	{
		gsp((OdGsBaseModel*)self);
	}

	/// <summary>
	/// fmi receives the word at offset 4 only when the first byte is zero.
	/// </summary>
	internal static unsafe void fnk(akk.reallocator* self)
	{
		if (*(byte*)self == 0)
		{
			fmi(*(int*)((nint)self + 4));
		}
	}

	internal static unsafe void fnn(void* p)
	{
		odrxFree(p);
	}

	/// <summary>
	/// True when gms reports more than 1 for the header 16 bytes below the data. For example, 2
	/// gives true and 1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fno(akk* self)
	{
		return gms((OdRefCounter*)(*(int*)self - 16)) > 1;
	}

	internal static unsafe void fnu(OdDbHandle* objects, uint numObjects)
	{
	}

	/// <summary>
	/// Zero-initialises one handle in place and skips a null pointer. The finally block calls
	/// delete only when the try did not complete, which happens only if an exception leaves it.
	/// </summary>
	internal static unsafe void fnv(OdDbHandle* pObject)
	{
		OdDbHandle* target = pObject;
		bool constructed = false;
		try
		{
			if (pObject != null)
			{
				*(long*)pObject = 0L;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)pObject);
			}
		}
	}

	/// <summary>
	/// Overlap-aware move of 8-byte handles. When the destination starts above the source but
	/// inside the source span, copying runs from the end backward so that unread source elements
	/// are not overwritten. Example: source at 0x100, destination at 0x108, three handles. Since
	/// 0x108 lies below 0x118, the handles at 0x110, 0x108 and 0x100 are copied to 0x118, 0x110 and
	/// 0x108 in that order.
	/// </summary>
	internal static unsafe void fnw(OdDbHandle* pDestination, OdDbHandle* pSource, uint numObjects)
	{
		if ((nuint)(nint)pDestination > (nuint)(nint)pSource)
		{
			uint size = numObjects * 8u;
			if ((nuint)(nint)pDestination < (nuint)((int)size + (nint)pSource))
			{
				if (numObjects == 0u)
				{
					return;
				}
				OdDbHandle* destination = (OdDbHandle*)((int)size + (nint)pDestination);
				int backOffset = (int)((nint)pSource - (nint)pDestination);
				do
				{
					numObjects = numObjects - 1u;
					destination = (OdDbHandle*)((nint)destination - 8);
					*(long*)destination = *(long*)(backOffset + (nint)destination);
				}
				while (numObjects != 0u);
				return;
			}
		}
		// Forward path, taken for disjoint ranges or a destination at or below the source; zero
		// elements copy nothing.
		uint remaining = numObjects;
		OdDbHandle* source = pSource;
		if (numObjects != 0u)
		{
			int forwardOffset = (int)((nint)pDestination - (nint)pSource);
			do
			{
				remaining = remaining - 1u;
				*(long*)(forwardOffset + (nint)source) = *(long*)source;
				source = (OdDbHandle*)((nint)source + 8);
			}
			while (remaining != 0u);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool fny()
	{
		return false;
	}

	internal static unsafe void fnu(OdDbHandle* pObject)
	{
	}

	/// <summary>
	/// Copy-constructs numObjects handles front to back. A write to a null destination is skipped,
	/// but both pointers still advance by 8 bytes.
	/// </summary>
	internal static unsafe void fnz(OdDbHandle* pDestination, OdDbHandle* pSource, uint numObjects)
	{
		if (numObjects != 0u)
		{
			do
			{
				numObjects = numObjects - 1u;
				OdDbHandle* target = pDestination;
				bool constructed = false;
				try
				{
					if (pDestination != null)
					{
						*(long*)pDestination = *(long*)pSource;
					}
					constructed = true;
				}
				finally
				{
					if (!constructed)
					{
						delete((void*)target, (void*)pDestination);
					}
				}
				pDestination = (OdDbHandle*)((nint)pDestination + 8);
				pSource = (OdDbHandle*)((nint)pSource + 8);
			}
			while (numObjects != 0u);
		}
	}

	/// <summary>
	/// Fills from the last slot backward with the same value. For three handles, the slots at byte
	/// offsets 16, 8 and 0 are written in that order.
	/// </summary>
	internal static unsafe void fnz(OdDbHandle* pDestination, uint numObjects, OdDbHandle* value)
	{
		if (numObjects != 0u)
		{
			OdDbHandle* current = (OdDbHandle*)((int)(numObjects * 8u) + (nint)pDestination);
			do
			{
				numObjects = numObjects - 1u;
				current = (OdDbHandle*)((nint)current - 8);
				OdDbHandle* target = current;
				OdDbHandle* place = current;
				bool constructed = false;
				try
				{
					if (current != null)
					{
						*(long*)current = *(long*)value;
					}
					constructed = true;
				}
				finally
				{
					if (!constructed)
					{
						delete((void*)target, (void*)place);
					}
				}
			}
			while (numObjects != 0u);
		}
	}

	/// <summary>
	/// Copies forward one 8-byte handle per step, using the fixed byte distance between destination
	/// and source, with no null check.
	/// </summary>
	internal static unsafe void foa(OdDbHandle* pDestination, OdDbHandle* pSource, uint numObjects)
	{
		if (numObjects != 0u)
		{
			int offset = (int)((nint)pDestination - (nint)pSource);
			do
			{
				numObjects = numObjects - 1u;
				*(long*)(offset + (nint)pSource) = *(long*)pSource;
				pSource = (OdDbHandle*)((nint)pSource + 8);
			}
			while (numObjects != 0u);
		}
	}

	/// <summary>
	/// Copy-constructs one handle from value, with the same null skip and exception-only delete as
	/// the zeroing overload.
	/// </summary>
	internal static unsafe void fnv(OdDbHandle* pObject, OdDbHandle* value)
	{
		OdDbHandle* target = pObject;
		bool constructed = false;
		try
		{
			if (pObject != null)
			{
				*(long*)pObject = *(long*)value;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)target, (void*)pObject);
			}
		}
	}

	internal static unsafe OdDbHandle* fod(OdDbHandle* _Src)
	{
		return _Src;
	}

	/// <summary>
	/// The element count is the byte distance shifted right by 3, because each handle is 8 bytes;
	/// 40 bytes give 5.
	/// </summary>
	internal static unsafe void foe(OdDbHandle* _First, OdDbHandle* _Last, std.akb* _Pred)
	{
		fof(_First, _Last, (int)((nint)_Last - (nint)_First >> 3), _Pred);
	}

	/// <summary>
	/// Calls foq once per range end while at least two handles remain, moving _Last down one handle
	/// each time. Masking with -8 rounds the byte count down to whole handles. Five handles (40
	/// bytes) produce calls on 5, 4, 3 and 2 elements.
	/// </summary>
	internal static unsafe void foi(OdDbHandle* _First, OdDbHandle* _Last, std.akb* _Pred)
	{
		int byteCount = (int)((nint)_Last - (nint)_First);
		if (16 <= (byteCount & -8))
		{
			int remaining = byteCount;
			do
			{
				foq(_First, _Last, _Pred);
				_Last = (OdDbHandle*)((nint)_Last - 8);
				remaining = remaining - 8;
			}
			while (16 <= (remaining & -8));
		}
	}

	/// <summary>
	/// Above 40 elements, with step = (count + 1) / 8, fot runs on three spaced triples near the
	/// start, the middle and the end, then once more on firstMid, _Mid and lastMid. For 80 elements
	/// step is 10, so the triples start at _First, _Mid - 10 and _Last - 20. Up to 40 elements, a
	/// single fot call on _First, _Mid and _Last is made.
	/// </summary>
	internal static unsafe void fok(OdDbHandle* _First, OdDbHandle* _Mid, OdDbHandle* _Last, std.akb* _Pred)
	{
		int count = (int)((nint)_Last - (nint)_First >> 3);
		if (40 < count)
		{
			uint step = (uint)((count + 1) / 8);
			int twoSteps = (int)step * 16;
			OdDbHandle* firstMid = (OdDbHandle*)((nint)_First + (int)(step * 8u));
			fot(_First, firstMid, (OdDbHandle*)(twoSteps + (nint)_First), _Pred);
			fot((OdDbHandle*)((nint)_Mid - (int)(step * 8u)), _Mid, (OdDbHandle*)((int)(step * 8u) + (nint)_Mid), _Pred);
			OdDbHandle* lastMid = (OdDbHandle*)((nint)_Last - (int)(step * 8u));
			fot((OdDbHandle*)((nint)_Last - twoSteps), lastMid, _Last, _Pred);
			fot(firstMid, _Mid, lastMid, _Pred);
		}
		else
		{
			fot(_First, _Mid, _Last, _Pred);
		}
	}

	/// <summary>
	/// Orders handles as unsigned 64-bit values, so a handle with the top bit set compares greater
	/// than all handles without it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fol(std.akb* self, OdDbHandle* _Left, OdDbHandle* _Right)
	{
		return (ulong)(*(long*)_Left) < (ulong)(*(long*)_Right);
	}

	/// <summary>
	/// Stores the two pointers as the first and second 32-bit words.
	/// </summary>
	internal static unsafe std.akn* fon(std.akn* self, OdDbHandle** _Val1, OdDbHandle** _Val2)
	{
		*(int*)self = *(int*)_Val1;
		*(int*)((nint)self + 4) = *(int*)_Val2;
		return self;
	}

	internal static unsafe OdDbHandle* foo(OdDbHandle* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Sifts the hole down toward the bottom, always moving the larger child up: the right child
	/// 2*hole+2 is taken unless the left child is larger by unsigned comparison. fow then pushes
	/// _Val back up, no higher than the starting hole. With an even _Bottom, the parent at
	/// maxNonLeaf has only a left child, and that case is handled after the loop. Example: with
	/// _Bottom 4 and hole 0, slot 0 is filled from slot 1 or 2. If slot 1 was taken, slot 1 then
	/// takes slot 3 and the hole becomes 3.
	/// </summary>
	internal static unsafe void fop(OdDbHandle* _First, int _Hole, int _Bottom, OdDbHandle* _Val, std.akb* _Pred)
	{
		int top = _Hole;
		int child = _Hole;
		int maxNonLeaf = (_Bottom - 1) / 2;
		if (_Hole < maxNonLeaf)
		{
			do
			{
				child = child * 2 + 2;
				if ((ulong)(*(long*)(child * 8 + (nint)_First)) < (ulong)(*(long*)(child * 8 + (nint)_First - 8)))
				{
					child = child - 1;
				}
				*(long*)(_Hole * 8 + (nint)_First) = *(long*)(child * 8 + (nint)_First);
				_Hole = child;
			}
			while (child < maxNonLeaf);
		}
		if (child == maxNonLeaf && _Bottom % 2 == 0)
		{
			*(long*)(_Hole * 8 + (nint)_First) = *(long*)(_Bottom * 8 + (nint)_First - 8);
			_Hole = _Bottom - 1;
		}
		fow(_First, _Hole, top, _Val, _Pred);
	}

	/// <summary>
	/// Copies backward so that the copied range ends at _Dest, and returns the new start; an empty
	/// range returns _Dest unchanged. Copying [A, A+16) to end D writes D-8, then D-16, and returns
	/// D-16.
	/// </summary>
	internal static unsafe OdDbHandle* fos(OdDbHandle* _First, OdDbHandle* _Last, OdDbHandle* _Dest)
	{
		OdDbHandle* destination = _Dest;
		OdDbHandle* source = _Last;
		if ((nint)_First != (nint)_Last)
		{
			do
			{
				source = (OdDbHandle*)((nint)source - 8);
				destination = (OdDbHandle*)((nint)destination - 8);
				*(long*)destination = *(long*)source;
			}
			while ((nint)source != (nint)_First);
		}
		return destination;
	}

	internal static unsafe OdDbHandle** fov(OdDbHandle** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Moves the hole upward while the parent is smaller than _Val, never passing _Top, then places
	/// _Val there. An equal parent stops the climb. Example: a hole at 3 checks parent 1, then
	/// parent 0.
	/// </summary>
	internal static unsafe void fow(OdDbHandle* _First, int _Hole, int _Top, OdDbHandle* _Val, std.akb* _Pred)
	{
		int parent = (_Hole - 1) / 2;
		if (_Top < _Hole)
		{
			do
			{
				ulong parentValue = (ulong)(*(long*)(parent * 8 + (nint)_First));
				if (parentValue >= (ulong)(*(long*)_Val))
				{
					break;
				}
				*(long*)(_Hole * 8 + (nint)_First) = (long)parentValue;
				_Hole = parent;
				parent = (parent - 1) / 2;
			}
			while (_Top < _Hole);
		}
		*(long*)(_Hole * 8 + (nint)_First) = *(long*)_Val;
	}

	/// <summary>
	/// Moves the first element into _Dest, then rebuilds the heap over the whole range from hole 0,
	/// with _Val as the value to place.
	/// </summary>
	internal static unsafe void fox(OdDbHandle* _First, OdDbHandle* _Last, OdDbHandle* _Dest, OdDbHandle* _Val, std.akb* _Pred)
	{
		*(long*)_Dest = *(long*)_First;
		fop(_First, 0, (int)((nint)_Last - (nint)_First >> 3), _Val, _Pred);
	}

	/// <summary>
	/// Performs the same backward copy as fos, walking _Last and _Dest down together and returning
	/// the final _Dest.
	/// </summary>
	internal static unsafe OdDbHandle* foz(OdDbHandle* _First, OdDbHandle* _Last, OdDbHandle* _Dest, std._General_ptr_iterator_tag tag)
	{
		if ((nint)_First != (nint)_Last)
		{
			do
			{
				_Last = (OdDbHandle*)((nint)_Last - 8);
				_Dest = (OdDbHandle*)((nint)_Dest - 8);
				*(long*)_Dest = *(long*)_Last;
			}
			while ((nint)_Last != (nint)_First);
		}
		return _Dest;
	}

	internal static unsafe ulong fpa(OdDbHandle* oh)
	{
		return (ulong)(*(long*)oh);
	}

	/// <summary>
	/// Uses unsigned comparison, matching the ordering used by fol and the heap helpers.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fpb(OdDbHandle* oh, ulong value)
	{
		return (ulong)(*(long*)oh) < value;
	}

	[SpecialName]
	internal static unsafe OdDbHandle* fdt(OdDbHandle* oh, OdDbHandle* value)
	{
		*(long*)oh = *(long*)value;
		return oh;
	}

	internal static unsafe OdDbHandle* fdt(OdDbHandle* oh)
	{
		*(long*)oh = 0L;
		return oh;
	}

	internal static unsafe OdDbHandle* fpc(OdDbHandle* oh, OdDbHandle* value)
	{
		*(long*)oh = *(long*)value;
		return oh;
	}

	internal static unsafe OdGiDrawable* fpf(ik* self)
	{
		return (OdGiDrawable*)(*(int*)self);
	}

	internal static unsafe ushort* fpq(OdString* self)
	{
		return dpo(self);
	}

	/// <summary>
	/// A length of -1 makes CompareStringW read each string up to its terminator. CompareStringW
	/// returns 1, 2 or 3 for less, equal or greater, so subtracting 2 yields -1, 0 or 1; a failing
	/// call returns 0, which gives -2.
	/// </summary>
	internal static unsafe int Od_stricmpW(ushort* str, ushort* str2)
	{
		return CompareStringW(0u, 1u, (char*)str, -1, (char*)str2, -1) - 2;
	}

	internal static unsafe ik* flw(ik* self)
	{
		*(int*)self = 0;
		return self;
	}

	internal static unsafe void fpt(std.exception_ptr* self)
	{
		__ExceptionPtrDestroy((void*)self);
	}

	[SpecialName]
	internal static unsafe std.exception_ptr* fpu(std.exception_ptr* self, std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy((void*)self, (void*)_Rhs);
		return self;
	}

	/// <summary>
	/// A zero count returns _First1 without calling memmove; otherwise memmove's return value is
	/// passed through, so overlapping ranges are handled.
	/// </summary>
	internal static unsafe sbyte* fpw(sbyte* _First1, sbyte* _First2, uint _Count)
	{
		sbyte* result;
		if (_Count == 0u)
		{
			result = _First1;
		}
		else
		{
			result = (sbyte*)memmove((void*)_First1, (void*)_First2, _Count);
		}
		return result;
	}

	internal static unsafe void fpx(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	/// <summary>
	/// This assignment clears self's first word instead of copying anything from other.
	/// </summary>
	[SpecialName]
	internal static unsafe std._Container_base12* edg(std._Container_base12* self, std._Container_base12* other)
	{
		*(int*)self = 0;
		return self;
	}

	[SpecialName]
	internal static unsafe std.alh* fpy(std.alh* self, std.alh* other)
	{
		return self;
	}

	/// <summary>
	/// Zero and values whose top bit is set pass through unchanged. Positive codes keep their low
	/// 16 bits under 0x80070000; for example, 5 becomes 0x80070005 and 0x12345 becomes 0x80072345.
	/// </summary>
	internal static int HRESULT_FROM_WIN32(uint x)
	{
		uint result;
		if ((int)x <= 0)
		{
			result = x;
		}
		else
		{
			result = (x & 0xFFFF) | 0x80070000u;
		}
		return (int)result;
	}

	/// <summary>
	/// Raises the exception with no argument array: the count is 0 and the pointer is null.
	/// </summary>
	internal static unsafe void fqo(uint dwExceptionCode, uint dwExceptionFlags)
	{
		RaiseException(dwExceptionCode, dwExceptionFlags, 0u, 0);
	}

	internal static unsafe ATL.CAtlException* fqp(ATL.CAtlException* self, int hr)
	{
		*(int*)self = hr;
		return self;
	}

	internal static unsafe void fqs(ATL.CComCriticalSection* self)
	{
	}

	/// <summary>
	/// Returns 0 when gtg succeeds. When gtg returns 0, the result is GetLastError mapped by the
	/// same formula as HRESULT_FROM_WIN32.
	/// </summary>
	internal static unsafe int fqt(ATL.CComCriticalSection* self)
	{
		int hr = 0;
		if (gtg((_RTL_CRITICAL_SECTION*)self, 0u, 0u) == 0)
		{
			uint error = GetLastError();
			uint code;
			if ((int)error <= 0)
			{
				code = error;
			}
			else
			{
				code = (error & 0xFFFF) | 0x80070000u;
			}
			hr = (int)code;
		}
		return hr;
	}

	/// <summary>
	/// Returns 0 in every case once the critical section has been deleted.
	/// </summary>
	internal static unsafe int fqu(ATL.CComCriticalSection* self)
	{
		DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
		return 0;
	}

	/// <summary>
	/// The instance handle is read from the 32-bit word at offset 4.
	/// </summary>
	internal static unsafe HINSTANCE__* fqv(ATL.CAtlBaseModule* self)
	{
		return (HINSTANCE__*)(*(int*)((nint)self + 4));
	}

	/// <summary>
	/// fqq is called only when src held a string but the copy came back null, so a null src assigns
	/// null without raising.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CComBSTR* fqz(ATL.CComBSTR* self, ATL.CComBSTR* src)
	{
		char* copy = fra(src);
		*(int*)self = (int)copy;
		if (*(int*)src != 0 && copy == null)
		{
			fqq(-2147024882);
		}
		return self;
	}

	/// <summary>
	/// A null string yields null. Otherwise the copy takes the byte length from SysStringByteLen,
	/// so a length not ending on a character boundary is kept.
	/// </summary>
	internal static unsafe char* fra(ATL.CComBSTR* self)
	{
		uint bstr = (uint)(*(int*)self);
		if (bstr == 0u)
		{
			return null;
		}
		return SysAllocStringByteLen(*(int*)self, SysStringByteLen(bstr));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool frb(ATL.CComBSTR* self)
	{
		return *(int*)self == 0;
	}

	/// <summary>
	/// The type field is set to 0 (VT_EMPTY) before VariantCopy, which clears the destination
	/// first. On failure the type becomes 10 (VT_ERROR), the failure code is stored at offset 8,
	/// and fqq is called with that code.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CComVariant* fsi(ATL.CComVariant* self, ATL.CComVariant* varSrc)
	{
		*(short*)self = 0;
		int result = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
		if (result < 0)
		{
			*(short*)self = 10;
			*(int*)((nint)self + 8) = result;
			fqq(result);
		}
		return self;
	}

	/// <summary>
	/// Returns VariantCopy's result to the caller instead of raising through fqq.
	/// </summary>
	internal static unsafe int fsj(ATL.CComVariant* self, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)self, pSrc);
	}

	/// <summary>
	/// Handles failure the same way as fsi, but without resetting the type field before the copy.
	/// </summary>
	internal static unsafe void fsk(ATL.CComVariant* self, tagVARIANT* pSrc)
	{
		int result = VariantCopy((tagVARIANT*)self, pSrc);
		if (result < 0)
		{
			*(short*)self = 10;
			*(int*)((nint)self + 8) = result;
			fqq(result);
		}
	}

	/// <summary>
	/// Transfers the handle: the source is zeroed before self receives the value, so afterwards
	/// only self holds it.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CHandle* fsl(ATL.CHandle* self, ATL.CHandle* h)
	{
		void* value = (void*)(*(int*)h);
		*(int*)h = 0;
		*(int*)self = (int)value;
		return self;
	}

	/// <summary>
	/// Overwrites the handle slot without reading its previous value.
	/// </summary>
	internal static unsafe void fsm(ATL.CHandle* self, void* h)
	{
		*(int*)self = (int)h;
	}

	/// <summary>
	/// Detaches the handle: the slot is zeroed and the previous value is returned.
	/// </summary>
	internal static unsafe void* fsn(ATL.CHandle* self)
	{
		int handle = *(int*)self;
		*(int*)self = 0;
		return (void*)handle;
	}

	internal static unsafe ATL.CAtlReleaseManagedClassFactories* fsx(ATL.CAtlReleaseManagedClassFactories* self)
	{
		return self;
	}

	/// <summary>
	/// Registers fta through _atexit_m.
	/// </summary>
	internal static unsafe void fsz()
	{
		_atexit_m((delegate*<void>)(&fta));
	}

	/// <summary>
	/// Moves the words at offsets 0, 4 and 8. All three are read out before key is zeroed, so self
	/// ends with key's values and key ends empty.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CRegKey* ftb(ATL.CRegKey* self, ATL.CRegKey* key)
	{
		uint samWOW64 = (uint)(*(int*)((nint)key + 4));
		ATL.CAtlTransactionManager* transaction = (ATL.CAtlTransactionManager*)(*(int*)((nint)key + 8));
		HKEY__* hKey = (HKEY__*)(*(int*)key);
		*(int*)key = 0;
		*(int*)((nint)key + 4) = 0;
		*(int*)((nint)key + 8) = 0;
		*(int*)self = (int)hKey;
		*(int*)((nint)self + 4) = (int)samWOW64;
		*(int*)((nint)self + 8) = (int)transaction;
		return self;
	}

	/// <summary>
	/// Returns the handle and clears all three words, leaving the object empty.
	/// </summary>
	internal static unsafe HKEY__* ftc(ATL.CRegKey* self)
	{
		int hKey = *(int*)self;
		*(int*)self = 0;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
		return (HKEY__*)hKey;
	}

	/// <summary>
	/// Stores the handle and resets the words at offsets 4 and 8 to zero.
	/// </summary>
	internal static unsafe void ftd(ATL.CRegKey* self, HKEY__* hKey)
	{
		*(int*)self = (int)hKey;
		*(int*)((nint)self + 4) = 0;
		*(int*)((nint)self + 8) = 0;
	}

	/// <summary>
	/// Rejects a null pointer, and any structure whose first word is not 44, with the same error
	/// code. Otherwise it zeroes the word at offset 28 and initialises the critical section at
	/// offset 4 through fqt, returning fqt's result.
	/// </summary>
	internal static unsafe int ftf(ATL._ATL_WIN_MODULE70* pWinModule)
	{
		if (pWinModule == null)
		{
			return -2147024809;
		}
		if (*(int*)pWinModule != 44)
		{
			return -2147024809;
		}
		*(int*)((nint)pWinModule + 28) = 0;
		return fqt((ATL.CComCriticalSection*)((nint)pWinModule + 4));
	}

	internal static unsafe QAtomicInt* ftg(QAtomicInt* self, int value)
	{
		*(int*)self = value;
		return self;
	}

	/// <summary>
	/// Delegates to fzf, with both lists viewed as afw.
	/// </summary>
	[SpecialName]
	internal static unsafe QStringList* fth(QStringList* self, QStringList* other)
	{
		fzf((afw*)self, (afw*)other);
		return self;
	}

	/// <summary>
	/// Copies three 32-bit words, at offsets 0, 4 and 8.
	/// </summary>
	[SpecialName]
	internal static unsafe QtMetaTypePrivate.VariantData* fti(QtMetaTypePrivate.VariantData* self, QtMetaTypePrivate.VariantData* other)
	{
		*(int*)self = *(int*)other;
		*(int*)((nint)self + 4) = *(int*)((nint)other + 4);
		*(int*)((nint)self + 8) = *(int*)((nint)other + 8);
		return self;
	}

	/// <summary>
	/// The color is a single 32-bit word and is copied whole, as is the transparency in ftk.
	/// </summary>
	[SpecialName]
	internal static unsafe OdCmEntityColor* ftj(OdCmEntityColor* self, OdCmEntityColor* color)
	{
		*(int*)self = *(int*)color;
		return self;
	}

	[SpecialName]
	internal static unsafe OdCmTransparency* ftk(OdCmTransparency* self, OdCmTransparency* transparency)
	{
		*(int*)self = *(int*)transparency;
		return self;
	}

	internal static unsafe void ftl(void* p)
	{
		odrxFree(p);
	}

	internal static unsafe void ftm(void* p)
	{
		odrxFree(p);
	}

	/// <summary>
	/// The extents hold two OdGePoint3d values of three doubles (24 bytes) each; fto returns the
	/// one at offset 0 and ftp the one at offset 24.
	/// </summary>
	internal static unsafe OdGePoint3d* fto(OdGeExtents3d* self)
	{
		return (OdGePoint3d*)self;
	}

	internal static unsafe OdGePoint3d* ftp(OdGeExtents3d* self)
	{
		return (OdGePoint3d*)((nint)self + 24);
	}

	/// <summary>
	/// The point sits at offset 8, after the 32-bit word that fts returns as a pointer.
	/// </summary>
	internal static unsafe OdGePoint3d* ftr(OdDbGripData* self)
	{
		return (OdGePoint3d*)((nint)self + 8);
	}

	internal static unsafe void* fts(OdDbGripData* self)
	{
		return (void*)(*(int*)self);
	}
}
