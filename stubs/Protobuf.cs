// Replaces protobuf's arena strings and the generated cast-channel message: has-bits at 8, the
// four string fields at 16, 20, 24 and 28, the binary payload at 32, the version at 36 and the
// payload type at 40.
using System.Runtime.InteropServices;

namespace google.protobuf
{
	internal struct Arena { }
}

namespace google.protobuf.@internal
{
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct ArenaStringPtr { }

	internal struct HasBits { }

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct ExplicitlyConstructed { }
}

namespace extensions.core_api.cast_channel
{
	[StructLayout(LayoutKind.Sequential, Size = 44)]
	internal struct CastMessage { }

	internal enum CastMessage_ProtocolVersion { CASTV2_1_0 = 0 }

	internal enum CastMessage_PayloadType { STRING = 0, BINARY = 1 }
}

internal partial class Module1
{
	// Points the field at a new string holding a copy of the value.
	internal static unsafe void ArenaStringCreateInstance(google.protobuf.@internal.ArenaStringPtr* self, std.basic_string* value)
	{
		std.basic_string* copy = (std.basic_string*)malloc((uint)sizeof(std.basic_string));
		StringTidyInit(copy);
		StringCopyAssign(copy, value);
		*(std.basic_string**)self = copy;
	}

	// MergeFrom: the fields that the source has.
	internal static unsafe void CastMessageMergeFrom(extensions.core_api.cast_channel.CastMessage* self, extensions.core_api.cast_channel.CastMessage* from)
	{
		int hasBits = *(int*)((byte*)from + 8);
		for (int field = 0; field < 5; field++)
		{
			if ((hasBits & (1 << field)) != 0)
			{
				google.protobuf.@internal.ArenaStringPtr* target = (google.protobuf.@internal.ArenaStringPtr*)((byte*)self + 16 + 4 * field);
				std.basic_string* source = *(std.basic_string**)((byte*)from + 16 + 4 * field);
				if (*(void**)target == null)
				{
					ArenaStringCreateInstance(target, source);
				}
				else
				{
					StringCopyAssign(ArenaStringGet(target), source);
				}
			}
		}
		if ((hasBits & 32) != 0)
		{
			CastMessageSetProtocolVersion(self, (extensions.core_api.cast_channel.CastMessage_ProtocolVersion)(*(int*)((byte*)from + 36)));
		}
		if ((hasBits & 64) != 0)
		{
			CastMessageSetPayloadType(self, CastMessageGetPayloadType(from));
		}
		*(int*)((byte*)self + 8) |= hasBits;
	}
}
