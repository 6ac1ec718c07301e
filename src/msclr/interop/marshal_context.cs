/*
 * Holds disposable wrappers for unmanaged memory used in string marshalling. MarshalledString
 * copies a managed string into a UTF-16 HGlobal buffer and writes its address to the caller's
 * pointer. NativeBuffer releases its buffer through Module1.DeleteArray, and marshal_context disposes
 * every IDisposable entry in its clean-up list. Each wrapper frees its memory on Dispose or,
 * failing that, in its finalizer, and Dispose suppresses finalization so the release happens once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace msclr.interop
{
	internal class context_node_base
	{
		public context_node_base()
		{
		}

		/// <summary>
		/// Static and shared by every context_node_base subclass; it starts true and nothing here
		/// changes it.
		/// </summary>
		public static bool _Needs_Context = true;
	}

	internal class NativeBuffer : context_node_base, IDisposable
	{
		~NativeBuffer()
		{
			Dispose(false);
		}

		unsafe void FreeBuffer()
		{
			Module1.DeleteArray(_ptr);
			// Keeps this object reachable until DeleteArray returns, so the finalizer cannot run while the
			// buffer is being released.
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches release _ptr through DeleteArray; the disposing flag only decides which path
			// makes the call.
			if (disposing)
			{
				Module1.DeleteArray(_ptr);
				GC.KeepAlive(this);
			}
			else
			{
				FreeBuffer();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private unsafe sbyte* _ptr;
	}
}

namespace msclr.interop
{
	internal class MarshalledString : context_node_base, IDisposable
	{
		~MarshalledString()
		{
			Dispose(false);
		}

		public unsafe MarshalledString(char** _to_object, string _from_object)
		{
			// StringToHGlobalUni copies the text plus a terminating zero char and returns
			// IntPtr.Zero for a null string. The pointer written to _to_object is valid only until
			// this object is disposed.
			this._ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)this._ip.ToPointer();
		}

		void FreeString()
		{
			// A null source string leaves _ip at zero, so nothing is freed for it.
			if (this._ip != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(this._ip);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				FreeString();
			}
			else
			{
				FreeString();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after the free keeps the finalizer from releasing the same
			// memory a second time.
			GC.SuppressFinalize(this);
		}

		private IntPtr _ip;
	}
}

namespace msclr.interop
{
	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		void DisposeCleanUpList()
		{
			// Entries are disposed in list order, and any entry that is not IDisposable is
			// skipped.
			foreach (object obj in this._clean_up_list)
			{
				IDisposable disposable = obj as IDisposable;
				if (disposable != null)
				{
					disposable.Dispose();
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The list is walked only on an explicit Dispose; a false flag does nothing.
			if (disposing)
			{
				DisposeCleanUpList();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public class Sentinel
		{
			public Sentinel()
			{
			}
		}
	}
}
