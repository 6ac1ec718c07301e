// The SQ foundation: reference-counted objects (strings, data, values, arrays, dictionaries,
// timers), linked lists and conditions. Every object is a native block that starts with its type
// and retain count; arrays, dictionaries and timers keep their contents in a managed object that
// the block holds through a GCHandle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// Block layout: the type as an int at offset 0, the retain count at 4, and the payload from 8.
	/// </summary>
	private const int SQObjectTypeOffset = 0;
	private const int SQObjectRetainOffset = 4;
	private const int SQObjectPayloadOffset = 8;

	/// <summary>
	/// Contents of a timer object. Clock runs from creation, and Timer stays null when no callback
	/// was given.
	/// </summary>
	private sealed class SQTimerState
	{
		public Stopwatch Clock = Stopwatch.StartNew();
		public Timer Timer;
	}

	private static unsafe void* SQObjectCreate(_SQObjectType type, uint payloadSize)
	{
		// The creator owns the first reference, so the retain count starts at 1.
		byte* block = (byte*)malloc(SQObjectPayloadOffset + payloadSize);
		*(int*)(block + SQObjectTypeOffset) = (int)type;
		*(int*)(block + SQObjectRetainOffset) = 1;
		return block;
	}

	private static unsafe void* SQObjectCreateManaged(_SQObjectType type, object contents)
	{
		byte* block = (byte*)SQObjectCreate(type, (uint)sizeof(IntPtr));
		*(IntPtr*)(block + SQObjectPayloadOffset) = GCHandle.ToIntPtr(GCHandle.Alloc(contents));
		return block;
	}

	private static unsafe T SQObjectContents<T>(void* o) where T : class
	{
		return (T)GCHandle.FromIntPtr(*(IntPtr*)((byte*)o + SQObjectPayloadOffset)).Target;
	}

	internal static unsafe _SQObjectType SQObjectGetType(void* o)
	{
		return (_SQObjectType)(*(int*)((byte*)o + SQObjectTypeOffset));
	}

	internal static unsafe void* SQObjectRetain(void* o)
	{
		if (o != null)
		{
			// Interlocked counting lets threads retain and release the same object at once.
			Interlocked.Increment(ref *(int*)((byte*)o + SQObjectRetainOffset));
		}
		return o;
	}

	internal static unsafe void SQObjectRelease(void* o)
	{
		// Only the release that brings the count to zero tears the object down; null is ignored.
		if (o == null || Interlocked.Decrement(ref *(int*)((byte*)o + SQObjectRetainOffset)) != 0)
		{
			return;
		}
		switch (SQObjectGetType(o))
		{
			case _SQObjectType.SQObjectTypeValue:
				// A value's payload is its pointer followed by its destroy callback, which may be
				// null.
				delegate*<void*, void> destroy = *(delegate*<void*, void>*)((byte*)o + SQObjectPayloadOffset + sizeof(IntPtr));
				if (destroy != null)
				{
					destroy(SQValueGetPointer((_SQValue*)o));
				}
				break;
			case _SQObjectType.SQObjectTypeArray:
				// Containers release each element they retained on insertion, so a last release
				// cascades through nested contents.
				foreach (IntPtr item in SQObjectContents<List<IntPtr>>(o))
				{
					SQObjectRelease((void*)item);
				}
				break;
			case _SQObjectType.SQObjectTypeDictionary:
				foreach (KeyValuePair<IntPtr, IntPtr> entry in SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(o))
				{
					SQObjectRelease((void*)entry.Key);
					SQObjectRelease((void*)entry.Value);
				}
				break;
			case _SQObjectType.SQObjectTypeTimer:
				SQObjectContents<SQTimerState>(o).Timer?.Dispose();
				break;
		}
		// Types that sort at or after Array in _SQObjectType are taken to keep a GCHandle in their
		// payload, so string, data and value must sort before it.
		if (SQObjectGetType(o) >= _SQObjectType.SQObjectTypeArray)
		{
			GCHandle.FromIntPtr(*(IntPtr*)((byte*)o + SQObjectPayloadOffset)).Free();
		}
		free(o);
	}

	internal static unsafe int SQObjectEquals(void* a, void* b)
	{
		if (a == b)
		{
			return 1;
		}
		if (a == null || b == null || SQObjectGetType(a) != SQObjectGetType(b))
		{
			return 0;
		}
		switch (SQObjectGetType(a))
		{
			// Strings and data compare by length and then byte by byte. The type check above keeps
			// a string and data with the same bytes unequal.
			case _SQObjectType.SQObjectTypeString:
			case _SQObjectType.SQObjectTypeData:
				uint length = SQDataGetLength((_SQData*)a);
				if (length != SQDataGetLength((_SQData*)b))
				{
					return 0;
				}
				byte* left = SQDataGetBytes((_SQData*)a), right = SQDataGetBytes((_SQData*)b);
				for (uint i = 0; i < length; i++)
				{
					if (left[i] != right[i])
					{
						return 0;
					}
				}
				return 1;
			case _SQObjectType.SQObjectTypeValue:
				// Values are equal only when they wrap the same pointer.
				return SQValueGetPointer((_SQValue*)a) == SQValueGetPointer((_SQValue*)b) ? 1 : 0;
			case _SQObjectType.SQObjectTypeArray:
				uint count = SQArrayCount((_SQArray*)a);
				if (count != SQArrayCount((_SQArray*)b))
				{
					return 0;
				}
				for (uint i = 0; i < count; i++)
				{
					if (SQObjectEquals(SQArrayObjectAtIndex((_SQArray*)a, i), SQArrayObjectAtIndex((_SQArray*)b, i)) == 0)
					{
						return 0;
					}
				}
				return 1;
			case _SQObjectType.SQObjectTypeDictionary:
				count = SQDictionaryCount((_SQDictionary*)a);
				if (count != SQDictionaryCount((_SQDictionary*)b))
				{
					return 0;
				}
				// Order does not matter: each key of a is looked up in b. A key missing from b
				// yields null, which fails unless a's value is also null.
				for (uint i = 0; i < count; i++)
				{
					void* key = SQDictionaryKeyAtIndex((_SQDictionary*)a, i);
					if (SQObjectEquals(SQDictionaryObjectForKey((_SQDictionary*)a, key), SQDictionaryObjectForKey((_SQDictionary*)b, key)) == 0)
					{
						return 0;
					}
				}
				return 1;
		}
		// Any other type, such as a timer, is equal only to itself.
		return 0;
	}

	// Strings and data: a length, then the bytes; a string's bytes are UTF-8 and end in a zero.
	internal static unsafe _SQData* SQDataWithBytes(void* bytes, uint length)
	{
		return (_SQData*)SQBytesCreate(_SQObjectType.SQObjectTypeData, (byte*)bytes, length);
	}

	internal static unsafe void* SQBytesCreate(_SQObjectType type, byte* bytes, uint length)
	{
		// Payload: a 4-byte length, the bytes, and one zero byte. The zero is added for data as
		// well, so any such block can be read as a C string.
		byte* block = (byte*)SQObjectCreate(type, 4 + length + 1);
		*(uint*)(block + SQObjectPayloadOffset) = length;
		byte* data = block + SQObjectPayloadOffset + 4;
		if (bytes != null)
		{
			Buffer.MemoryCopy(bytes, data, length, length);
		}
		data[length] = 0;
		return block;
	}

	internal static unsafe byte* SQDataGetBytes(_SQData* data)
	{
		return (byte*)data + SQObjectPayloadOffset + 4;
	}

	internal static unsafe uint SQDataGetLength(_SQData* data)
	{
		return *(uint*)((byte*)data + SQObjectPayloadOffset);
	}

	// length 0 takes the string up to its terminating zero.
	internal static unsafe _SQString* SQStringWithCString(sbyte* cString, uint length)
	{
		if (cString == null)
		{
			return null;
		}
		// So ("abc", 0) measures to 3, and a zero-length string cannot be asked for this way.
		if (length == 0)
		{
			while (cString[length] != 0)
			{
				length++;
			}
		}
		return (_SQString*)SQBytesCreate(_SQObjectType.SQObjectTypeString, (byte*)cString, length);
	}

	internal static unsafe sbyte* SQStringCString(_SQString* str)
	{
		return str == null ? null : (sbyte*)SQDataGetBytes((_SQData*)str);
	}

	internal static unsafe uint SQStringGetLength(_SQString* str)
	{
		return SQDataGetLength((_SQData*)str);
	}

	// Writes at most maxChars - 1 UTF-16 units and a terminating zero; returns the units written.
	internal static unsafe int SQStringToWChar(_SQString* str, char* buffer, int maxChars)
	{
		if (maxChars <= 0)
		{
			return 0;
		}
		string text = str == null ? string.Empty : Encoding.UTF8.GetString(SQDataGetBytes((_SQData*)str), (int)SQStringGetLength(str));
		// With maxChars 4, "hello" becomes "hel" and a zero, and 3 is returned.
		int count = Math.Min(text.Length, maxChars - 1);
		for (int i = 0; i < count; i++)
		{
			buffer[i] = text[i];
		}
		buffer[count] = '\0';
		return count;
	}

	internal static unsafe _SQString* SQStringLastPathComponent(sbyte* path)
	{
		if (path == null)
		{
			return null;
		}
		sbyte* start = path;
		// Start moves past every separator that has a character after it, so trailing separators
		// are ignored. "a/b/" gives "b", "dir\file.txt" gives "file.txt", and "/" gives an empty
		// string.
		for (sbyte* p = path; *p != 0; p++)
		{
			if ((*p == '/' || *p == '\\') && p[1] != 0)
			{
				start = p + 1;
			}
		}
		uint length = 0;
		while (start[length] != 0 && start[length] != '/' && start[length] != '\\')
		{
			length++;
		}
		// An empty name is built directly, since SQStringWithCString would read length 0 as
		// measuring to the zero.
		return length == 0 ? (_SQString*)SQBytesCreate(_SQObjectType.SQObjectTypeString, null, 0) : SQStringWithCString(start, length);
	}

	internal static unsafe int CStringEqualToCString(sbyte* a, sbyte* b)
	{
		if (a == null || b == null)
		{
			// Two null pointers are equal; one null is not.
			return a == b ? 1 : 0;
		}
		while (*a != 0 && *a == *b)
		{
			a++;
			b++;
		}
		// Equal only when both strings end at the same place with the same bytes before it.
		return *a == *b ? 1 : 0;
	}

	// Values: a pointer and the callback that destroys it with the last release.
	internal static unsafe _SQValue* SQValueWithValueAndDestroyCallback(void* pointer, delegate*<void*, void> destroy)
	{
		byte* block = (byte*)SQObjectCreate(_SQObjectType.SQObjectTypeValue, (uint)(2 * sizeof(IntPtr)));
		*(void**)(block + SQObjectPayloadOffset) = pointer;
		*(delegate*<void*, void>*)(block + SQObjectPayloadOffset + sizeof(IntPtr)) = destroy;
		return (_SQValue*)block;
	}

	internal static unsafe void* SQValueGetPointer(_SQValue* value)
	{
		return value == null ? null : *(void**)((byte*)value + SQObjectPayloadOffset);
	}

	// Arrays and dictionaries retain what they hold.
	internal static unsafe _SQArray* SQArrayCreate()
	{
		return (_SQArray*)SQObjectCreateManaged(_SQObjectType.SQObjectTypeArray, new List<IntPtr>());
	}

	internal static unsafe uint SQArrayCount(_SQArray* array)
	{
		return array == null ? 0u : (uint)SQObjectContents<List<IntPtr>>(array).Count;
	}

	internal static unsafe void* SQArrayObjectAtIndex(_SQArray* array, uint index)
	{
		// An index out of range throws from the List.
		return (void*)SQObjectContents<List<IntPtr>>(array)[(int)index];
	}

	internal static unsafe void SQArrayInsertObjectAtIndex(_SQArray* array, void* o, uint index)
	{
		// The array takes its own reference, and the caller keeps theirs.
		SQObjectContents<List<IntPtr>>(array).Insert((int)index, (IntPtr)SQObjectRetain(o));
	}

	internal static unsafe void SQArrayAppendObject(_SQArray* array, void* o)
	{
		SQArrayInsertObjectAtIndex(array, o, SQArrayCount(array));
	}

	internal static unsafe void SQArrayRemoveObjectAtIndex(_SQArray* array, uint index)
	{
		List<IntPtr> items = SQObjectContents<List<IntPtr>>(array);
		IntPtr item = items[(int)index];
		items.RemoveAt((int)index);
		SQObjectRelease((void*)item);
	}

	internal static unsafe int SQArrayIndexOfObject(_SQArray* array, void* o)
	{
		// Matches by content through SQObjectEquals, not by pointer, and returns the first match.
		for (uint i = 0; i < SQArrayCount(array); i++)
		{
			if (SQObjectEquals(SQArrayObjectAtIndex(array, i), o) != 0)
			{
				return (int)i;
			}
		}
		return -1;
	}

	internal static unsafe _SQDictionary* SQDictionaryCreate()
	{
		// Entries live in a list of pairs, so lookups are linear and KeyAtIndex walks them in
		// insertion order.
		return (_SQDictionary*)SQObjectCreateManaged(_SQObjectType.SQObjectTypeDictionary, new List<KeyValuePair<IntPtr, IntPtr>>());
	}

	private static unsafe int SQDictionaryIndexOfKey(_SQDictionary* dictionary, void* key)
	{
		List<KeyValuePair<IntPtr, IntPtr>> entries = SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary);
		// Keys match by content, so two string objects with the same text are one key.
		return entries.FindIndex(entry => SQObjectEquals((void*)entry.Key, key) != 0);
	}

	internal static unsafe uint SQDictionaryCount(_SQDictionary* dictionary)
	{
		return dictionary == null ? 0u : (uint)SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary).Count;
	}

	internal static unsafe void* SQDictionaryKeyAtIndex(_SQDictionary* dictionary, uint index)
	{
		return (void*)SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary)[(int)index].Key;
	}

	internal static unsafe void* SQDictionaryObjectForKey(_SQDictionary* dictionary, void* key)
	{
		int index = dictionary == null ? -1 : SQDictionaryIndexOfKey(dictionary, key);
		return index < 0 ? null : (void*)SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary)[index].Value;
	}

	internal static unsafe void SQDictionarySetObjectForKey(_SQDictionary* dictionary, void* o, void* key)
	{
		// Removing first means a key that is set again moves to the end, and its old key and value
		// are released.
		SQDictionaryRemoveObjectForKey(dictionary, key);
		SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary).Add(new KeyValuePair<IntPtr, IntPtr>((IntPtr)SQObjectRetain(key), (IntPtr)SQObjectRetain(o)));
	}

	internal static unsafe void SQDictionaryRemoveObjectForKey(_SQDictionary* dictionary, void* key)
	{
		int index = SQDictionaryIndexOfKey(dictionary, key);
		if (index >= 0)
		{
			List<KeyValuePair<IntPtr, IntPtr>> entries = SQObjectContents<List<KeyValuePair<IntPtr, IntPtr>>>(dictionary);
			KeyValuePair<IntPtr, IntPtr> entry = entries[index];
			entries.RemoveAt(index);
			SQObjectRelease((void*)entry.Key);
			SQObjectRelease((void*)entry.Value);
		}
	}

	// Lists: nodes of value, previous and next; a list holds its values without retaining them.
	internal static unsafe _SQList* SQListAppend(_SQList* list, void* value, uint size)
	{
		_SQList* node = (_SQList*)malloc((uint)sizeof(_SQList));
		node->value = value;
		node->next = null;
		node->prev = null;
		if (list == null)
		{
			// An empty list gets the new node as its head. Values are stored as given.
			return node;
		}
		_SQList* last = list;
		// Appending walks to the tail, so it costs the length of the list.
		while (last->next != null)
		{
			last = last->next;
		}
		last->next = node;
		node->prev = last;
		return list;
	}

	internal static unsafe _SQList* SQListRemove(_SQList* list, void* value)
	{
		for (_SQList* node = list; node != null; node = node->next)
		{
			if (node->value == value)
			{
				if (node->prev != null)
				{
					node->prev->next = node->next;
				}
				else
				{
					// Removing the head makes the next node the head, so callers must use the
					// returned pointer.
					list = node->next;
				}
				if (node->next != null)
				{
					node->next->prev = node->prev;
				}
				free(node);
				// Only the first node holding this value is removed.
				break;
			}
		}
		return list;
	}

	internal static unsafe void SQListDestroy(_SQList* list)
	{
		while (list != null)
		{
			_SQList* next = list->next;
			// Frees the nodes only; the values they point to are left alone.
			free(list);
			list = next;
		}
	}

	// Timers: the time since they were created and, when given a callback, a repeating call.
	internal static unsafe _SQTimer* SQTimerCreate(double interval, delegate*<_SQTimer*, void*, void> fired, void* context)
	{
		SQTimerState state = new SQTimerState();
		_SQTimer* timer = (_SQTimer*)SQObjectCreateManaged(_SQObjectType.SQObjectTypeTimer, state);
		if (fired != null)
		{
			IntPtr self = (IntPtr)timer, callback = (IntPtr)fired, argument = (IntPtr)context;
			// The interval is in seconds: 0.5 gives a 500 ms period. The first call comes one
			// period after creation, on a thread-pool thread.
			int period = (int)(interval * 1000);
			state.Timer = new Timer(_ => ((delegate*<_SQTimer*, void*, void>)callback)((_SQTimer*)self, (void*)argument), null, period, period);
		}
		return timer;
	}

	internal static unsafe double SQTimerGetDurationSinceStart(_SQTimer* timer)
	{
		return SQObjectContents<SQTimerState>(timer).Clock.Elapsed.TotalSeconds;
	}

	internal static unsafe void SQTimerDestroy(_SQTimer* timer)
	{
		SQObjectRelease(timer);
	}

	// Conditions: a waiter sleeps, with its critical section left, until the next signal.
	private static readonly Dictionary<IntPtr, object> conditions = new Dictionary<IntPtr, object>();

	private static unsafe object SQConditionMonitor(_SQCondition* condition)
	{
		lock (conditions)
		{
			// Each condition address gets one monitor object on first use, and the outer lock
			// guards the table across threads.
			if (!conditions.TryGetValue((IntPtr)condition, out object monitor))
			{
				conditions[(IntPtr)condition] = monitor = new object();
			}
			return monitor;
		}
	}

	internal static unsafe void _SQConditionWait(_SQCondition* condition, _RTL_CRITICAL_SECTION* criticalSection)
	{
		object monitor = SQConditionMonitor(condition);
		lock (monitor)
		{
			// The condition's first int counts signals. The count is read under the monitor before
			// the critical section is left, and a signal needs the same monitor, so a signal that
			// arrives before Monitor.Wait still changes the count and is not lost. The loop also
			// waits again if woken with no new signal.
			int generation = *(int*)condition;
			LeaveCriticalSection(criticalSection);
			while (*(int*)condition == generation)
			{
				Monitor.Wait(monitor);
			}
		}
		// The critical section is re-entered after the monitor is let go, so the monitor is not
		// held while waiting for it.
		EnterCriticalSection(criticalSection);
	}

	internal static unsafe void _SQConditionSignal(_SQCondition* condition)
	{
		object monitor = SQConditionMonitor(condition);
		lock (monitor)
		{
			(*(int*)condition)++;
			// PulseAll wakes every current waiter; each sees the new count and returns.
			Monitor.PulseAll(monitor);
		}
	}
}
