/*
 * Declares several assembly-level marker attributes, each in its own namespace, whose constructors
 * take one string and ignore it. It also declares an 8-byte exception_ptr value type that has no
 * fields of its own. Its two static helpers work only on pointers to that value: CopyFrom forwards
 * to Module1.__ExceptionPtrCopy, and Destroy forwards to Module1.__ExceptionPtrDestroy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace vc.cppcli.attributes.i
{
	/// <summary>
	/// Can be applied to an assembly more than once, with each use naming one namespace string.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		/// <summary>
		/// The argument is not stored, so the attribute carries no data at run time.
		/// </summary>
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}

namespace vc.cppcli.attributes.aj
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}

namespace std
{
	/// <summary>
	/// Size = 8 fixes the managed size at 8 bytes even though no fields are declared, so code
	/// reaches the value only through its address.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct exception_ptr
	{
		[SpecialName]
		public static unsafe void CopyFrom(exception_ptr* _Where, exception_ptr* _Right)
		{
			// A null destination skips the copy, while the source pointer is passed on without a
			// check.
			if (_Where != null)
			{
				Module1.__ExceptionPtrCopy(_Where, _Right);
			}
		}

		[SpecialName]
		public static unsafe void Destroy(exception_ptr* _Where)
		{
			// Forwards unconditionally, including a null pointer.
			Module1.__ExceptionPtrDestroy(_Where);
		}
	}
}

namespace vc.cppcli.attributes.u
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}

namespace vc.cppcli.attributes.ar
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}

namespace vc.cppcli.attributes.o
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}

namespace vc.cppcli.attributes.k
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		public CppInlineNamespaceAttribute(string _)
		{
		}
	}
}
