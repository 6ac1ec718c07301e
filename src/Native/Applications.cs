// Applications: a native APApplication record made from a window, with the applications under it.
using System;

internal partial class Module1
{
	/// <summary>
	/// Frees everything APApplicationCreate set up (both strings, the icon copy, the children
	/// vector) and then the record itself. APApplicationAddChild hands it to each child's shared
	/// control block as that child's destructor.
	/// </summary>
	private static unsafe void APApplicationDestroy(void* o)
	{
		Zaltefen.Native.APApplication* application = (Zaltefen.Native.APApplication*)o;
		StringTidyDeallocate(&application->name);
		StringTidyDeallocate(&application->windowName);
		// CopyIcon can return null, for example when the class has no icon, so DestroyIcon runs
		// only on a copy that exists.
		if (application->icon != null)
		{
			DestroyIcon(application->icon);
		}
		ApplicationVectorTidy(&application->children);
		free(application);
	}

	// The process id, module name, title and a copy of the class icon of the window.
	internal static unsafe Zaltefen.Native.APApplication* APApplicationCreate(HWND__* hwnd)
	{
		Zaltefen.Native.APApplication* application = (Zaltefen.Native.APApplication*)malloc((uint)sizeof(Zaltefen.Native.APApplication));
		uint processId;
		GetWindowThreadProcessId(hwnd, &processId);
		application->processID = (int)processId;
		// One 260-byte stack buffer serves both Win32 calls, which write at most 259 characters
		// plus a terminator; the module path is assigned before the title call reuses the buffer.
		sbyte* buffer = stackalloc sbyte[260];
		StringTidyInit(&application->name);
		GetWindowModuleFileNameA(hwnd, buffer, 260);
		StringAssign(&application->name, buffer);
		StringTidyInit(&application->windowName);
		GetWindowTextA(hwnd, buffer, 260);
		StringAssign(&application->windowName, buffer);
		application->hwnd = hwnd;
		application->icon = CopyIcon((HICON__*)GetClassLongA(hwnd, -14));
		*(long*)&application->children = 0;
		*(int*)((byte*)&application->children + 8) = 0;
		return application;
	}

	// Appends the child to the parent's vector, which then shares it.
	internal static unsafe void APApplicationAddChild(Zaltefen.Native.APApplication* parent, Zaltefen.Native.APApplication* child)
	{
		std.ApplicationVector* children = &parent->children;
		// Each entry is 8 bytes, a child pointer and its control-block pointer stored as two ints,
		// so begin and end 24 bytes apart give a count of 3.
		int count = (int)((byte*)ApplicationVectorEnd(children) - (byte*)ApplicationVectorBegin(children)) / 8;
		int* items = (int*)malloc((uint)((count + 1) * 8));
		memmove(items, ApplicationVectorBegin(children), (uint)(count * 8));
		// The new pair goes at int indexes count*2 and count*2+1, just after the moved pairs.
		items[count * 2] = (int)child;
		items[count * 2 + 1] = (int)SharedControlBlockCreate(child, &APApplicationDestroy);
		// The old array is freed only after its pairs were moved. Begin, end and capacity, at byte
		// offsets 0, 4 and 8, are then reset so that capacity equals size after each add.
		free(*(void**)children);
		*(int**)children = items;
		*(int**)((byte*)children + 4) = items + (count + 1) * 2;
		*(int**)((byte*)children + 8) = items + (count + 1) * 2;
	}

	/// <summary>
	/// Destroys the record outright, its children vector included.
	/// </summary>
	internal static unsafe void APApplicationRelease(Zaltefen.Native.APApplication* application)
	{
		APApplicationDestroy(application);
	}
}
