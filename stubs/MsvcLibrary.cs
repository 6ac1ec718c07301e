// Replaces the MSVC standard library and C runtime that the module linked: memory, strings
// (std::string on its 32-bit layout: 16-byte buffer, size at 16, capacity at 20), shared-pointer
// control blocks and vectors of shared pointers (first, last and end pointers).
using System;
using System.Runtime.InteropServices;

namespace std
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	public struct basic_string { }

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct _String_val
	{
		[StructLayout(LayoutKind.Sequential, Size = 16)]
		internal struct _Bxty { }
	}

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct _Compressed_pair { }

	internal struct allocator { }
	internal struct _One_then_variadic_args_t { }
	internal struct _Equal_allocators { }
	internal struct _Container_base0 { }
	internal struct _Fake_allocator { }
	internal struct _Fake_proxy_ptr_impl { }
	internal struct ou { }

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct _Iterator_base12 { }

	// shared_ptr<APDisplay> and shared_ptr<APApplication>: the object, then its control block.
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct DisplayPtr { }
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ApplicationPtr { }
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct DisplaySharedPtr { }
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ApplicationSharedPtr { }

	// vector<shared_ptr<...>>: first, last, end.
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct DisplayVector { }
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct ApplicationVector { }
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct DisplayVectorValue { }
	[StructLayout(LayoutKind.Sequential, Size = 12)]
	internal struct ApplicationVectorValue { }

	internal struct DisplayAllocator { }
	internal struct ApplicationAllocator { }
}

namespace msclr.interop.details
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct char_buffer { }
}

internal partial class Module1
{
	internal static unsafe void* malloc(uint size)
	{
		// A failed C malloc returns null, while AllocHGlobal throws OutOfMemoryException here.
		return (void*)Marshal.AllocHGlobal((int)Math.Max(size, 1u));
	}

	internal static unsafe void free(void* memory)
	{
		if (memory != null)
		{
			Marshal.FreeHGlobal((IntPtr)memory);
		}
	}

	internal static unsafe void* @new(uint size)
	{
		return malloc(size);
	}

	internal static unsafe void delete(void* memory, uint size)
	{
		free(memory);
	}

	internal static unsafe void* memmove(void* destination, void* source, uint count)
	{
		Buffer.MemoryCopy(source, destination, count, count);
		return destination;
	}

	internal static unsafe sbyte* FindSubstring(sbyte* haystack, sbyte* needle)
	{
		uint index = TraitsFind(haystack, CharLength(haystack), 0, needle, CharLength(needle));
		return index == uint.MaxValue ? null : haystack + index;
	}

	internal static unsafe long _time64(long* time)
	{
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (time != null)
		{
			*time = now;
		}
		return now;
	}

	// The delete of a large block, which AllocateManuallyVectorAligned aligned.
	private static unsafe void CharDeallocate(sbyte* buffer, uint count)
	{
		free(count >= 4096u ? *(void**)((byte*)buffer - 4) : buffer);
	}

	internal static void ThrowBadArrayNewLength()
	{
		// The C++ library throws std::bad_array_new_length, while this stub throws a managed
		// OverflowException.
		throw new OverflowException("bad array new length");
	}

	internal static void _invalid_parameter_noinfo_noreturn()
	{
		// The CRT calls the invalid-parameter handler, which by default ends the process, while
		// this stub throws an ArgumentException that callers can catch.
		throw new ArgumentException("invalid parameter");
	}

	internal static void ThrowStringOutOfRange()
	{
		throw new ArgumentOutOfRangeException("invalid string position");
	}

	// std::string
	internal static unsafe int TraitsCompare(sbyte* left, uint leftSize, sbyte* right, uint rightSize)
	{
		int result = CharCompare(left, right, Math.Min(leftSize, rightSize));
		if (result != 0)
		{
			return result;
		}
		return leftSize < rightSize ? -1 : (leftSize > rightSize ? 1 : 0);
	}

	internal static unsafe std.basic_string* StringAssignChars(std.basic_string* self, sbyte* chars, uint count)
	{
		uint capacity = *(uint*)((byte*)self + 20);
		if (count > capacity)
		{
			uint newCapacity = Math.Max(count | 15u, capacity + capacity / 2);
			sbyte* buffer = CharAllocate((std.allocator*)self, newCapacity + 1);
			memmove(buffer, chars, count);
			if (capacity >= 16u)
			{
				CharDeallocate(*(sbyte**)self, capacity + 1);
			}
			*(sbyte**)self = buffer;
			*(uint*)((byte*)self + 20) = newCapacity;
		}
		else
		{
			memmove(StringGetPointer(self), chars, count);
		}
		*(uint*)((byte*)self + 16) = count;
		StringGetPointer(self)[count] = 0;
		return self;
	}

	internal static unsafe std.basic_string* StringReplaceChars(std.basic_string* self, uint offset, uint removed, sbyte* chars, uint count)
	{
		uint size = StringSize(self);
		StringCheckOffset((std._String_val*)self, offset);
		removed = Math.Min(removed, size - offset);
		byte[] result = new byte[size - removed + count];
		Marshal.Copy((IntPtr)StringGetPointer(self), result, 0, (int)offset);
		Marshal.Copy((IntPtr)chars, result, (int)offset, (int)count);
		Marshal.Copy((IntPtr)(StringGetPointer(self) + offset + removed), result, (int)(offset + count), (int)(size - offset - removed));
		fixed (byte* bytes = result)
		{
			return StringAssignChars(self, (sbyte*)bytes, (uint)result.Length);
		}
	}

	internal static unsafe void StringTidyDeallocate(std.basic_string* self)
	{
		uint capacity = *(uint*)((byte*)self + 20);
		if (capacity >= 16u)
		{
			CharDeallocate(*(sbyte**)self, capacity + 1);
		}
		StringTidyInit(self);
	}

	internal static unsafe void StringTakeContents(std.basic_string* self, std.basic_string* right)
	{
		memmove(self, right, (uint)sizeof(std.basic_string));
		StringTidyInit(right);
	}

	// A shared pointer's control block: the deleter, the use count and the weak count, then the
	// object. The object is destroyed when the uses reach zero, the block when the weaks do.
	internal static unsafe void* SharedControlBlockCreate(void* o, delegate*<void*, void> deleter)
	{
		int* block = (int*)malloc(16);
		*(delegate*<void*, void>*)block = deleter;
		block[1] = 1;
		block[2] = 1;
		*(void**)(block + 3) = o;
		return block;
	}

	internal static unsafe void SharedControlBlockRelease(uint controlBlock)
	{
		int* block = (int*)controlBlock;
		if (System.Threading.Interlocked.Decrement(ref block[1]) != 0)
		{
			return;
		}
		delegate*<void*, void> deleter = *(delegate*<void*, void>*)block;
		if (deleter != null)
		{
			deleter(*(void**)(block + 3));
		}
		else
		{
			free(*(void**)(block + 3));
		}
		if (System.Threading.Interlocked.Decrement(ref block[2]) == 0)
		{
			free(block);
		}
	}

	internal static unsafe void DisplayVectorTidy(std.DisplayVector* self)
	{
		DisplayVectorDestroyRange(self, DisplayVectorBegin(self), DisplayVectorEnd(self));
		free(*(void**)self);
		*(long*)self = 0;
		*(int*)((byte*)self + 8) = 0;
	}

	internal static unsafe void ApplicationVectorTidy(std.ApplicationVector* self)
	{
		ApplicationVectorDestroyRange(self, ApplicationVectorBegin(self), ApplicationVectorEnd(self));
		free(*(void**)self);
		*(long*)self = 0;
		*(int*)((byte*)self + 8) = 0;
	}

	// msclr char buffers
	internal static unsafe sbyte* NewArray(uint size)
	{
		return (sbyte*)malloc(size);
	}

	internal static unsafe void DeleteArray(void* buffer)
	{
		free(buffer);
	}

	// std::exception_ptr: a shared pointer to the exception.
	internal static unsafe void __ExceptionPtrCopy(void* destination, void* source)
	{
		__ExceptionPtrDestroy(destination);
		*(long*)destination = *(long*)source;
		int* block = ((int**)destination)[1];
		if (block != null)
		{
			System.Threading.Interlocked.Increment(ref block[1]);
		}
	}

	internal static unsafe void __ExceptionPtrDestroy(void* pointer)
	{
		if (pointer != null && ((int*)pointer)[1] != 0)
		{
			SharedControlBlockRelease((uint)((int*)pointer)[1]);
		}
		if (pointer != null)
		{
			*(long*)pointer = 0;
		}
	}

	/// <summary>
	/// The CRT keeps the current exception per thread, while this stub shares one 8-byte block
	/// among all threads, with the pointer first and the context next.
	/// </summary>
	private static readonly unsafe void** currentException = (void**)malloc(8);

	internal static unsafe void** __current_exception()
	{
		return currentException;
	}

	internal static unsafe void** __current_exception_context()
	{
		return currentException + 1;
	}

	internal static void terminate()
	{
		// std::terminate calls the handler installed by set_terminate, which by default calls
		// abort, while this stub always calls Environment.FailFast.
		Environment.FailFast("terminate called");
	}
}
