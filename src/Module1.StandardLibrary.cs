/*
 * Provides small unsafe helpers that read and write native objects at fixed byte offsets, with
 * pointers held as 32-bit words. The media capture helpers keep a capture's position, type and
 * photo data in step with its playlist and HLS server, and the server and playlist callbacks
 * receive the capture as their context. Container and string routines follow the standard
 * library's layouts: shared-pointer elements keep their control block at offset 4, and strings
 * keep text inline until the capacity word reaches 16. Message accessors set presence bits in the
 * word at offset 8 alongside the field writes. The channel helpers look up handlers by namespace,
 * report status, and take a retained reference under a lock, dropping their temporary lock
 * reference on each path after it is taken.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Stores a new playback position at offset 72 and, when a playlist is attached, records it for
    /// the capture's media file. An unchanged position returns at once, so repeated calls with the
    /// same value never reach the playlist or trigger a save.
    /// </summary>
    internal static unsafe void APMediaCaptureSetCurrentPosition(_APMediaCapture* self, double position, [MarshalAs(UnmanagedType.U1)] bool shouldSave)
    {
        if (*(double*)((nint)self + 72) != position)
        {
            *(double*)((nint)self + 72) = position;
            // Offset 88 holds the playlist pointer as a 32-bit word. Zero means there is no
            // playlist, and the position then lives only on the capture.
            if (*(int*)((nint)self + 88) != 0)
            {
                _SQString* filePath = APMediaCaptureGetMediaFilePath(self);
                // Without a file path there is no key to store the position under, so the playlist
                // update is skipped while the capture's own value stays updated.
                if (filePath != null)
                {
                    // Passes the value just written at offset 72, which equals position at this
                    // point, and forwards shouldSave unchanged.
                    APMediaPlaylistSetPositionForFile(*(_APMediaPlaylist**)((nint)self + 88), filePath, *(double*)((nint)self + 72), shouldSave);
                }
            }
        }
    }

    /// <summary>
    /// Offset 52 holds the file type as a plain int. The cast does no range check, so an unexpected
    /// stored value comes back as an undefined enum value.
    /// </summary>
    internal static unsafe APHLSFileType APMediaCaptureGetMediaType(_APMediaCapture* self)
    {
        return (APHLSFileType)(*(int*)((nint)self + 52));
    }

    /// <summary>
    /// Returns the MIME type pointer stored at offset 48 as it is. No retain happens here.
    /// </summary>
    internal static unsafe _SQString* APMediaCaptureGetMediaMimeType(_APMediaCapture* self)
    {
        return (_SQString*)(*(int*)((nint)self + 48));
    }

    internal static unsafe _SQData* APMediaCaptureGetPhotoData(_APMediaCapture* self)
    {
        // The server pointer sits at offset 24 and the file tag at offset 28. The tag is read as a
        // signed int and reinterpreted as uint, so the bits pass through unchanged.
        return APHLSServerGetPhotoDataForFile(*(_APHLSServer**)((nint)self + 24), (uint)(*(int*)((nint)self + 28)));
    }

    /// <summary>
    /// Playlist removal notification. The context is the capture, whose server pointer sits at
    /// offset 24.
    /// </summary>
    internal static unsafe void MediaPlaylistRemoveFileCallback(_APMediaPlaylist* self, uint fileTag, void* context)
    {
        // uint.MaxValue acts as a sentinel tag meaning every file, so the whole server list is
        // cleared instead of a single entry.
        if (fileTag == uint.MaxValue)
        {
            APHLSServerRemoveAllMediaFiles(*(_APHLSServer**)((nint)context + 24));
        }
        else
        {
            APHLSServerRemoveMediaFile(*(_APHLSServer**)((nint)context + 24), fileTag);
        }
    }

    /// <summary>
    /// Fetches the server's preview list for the tag stored at context offset 28 and stores it
    /// under mediaURL in the playlist at offset 88. The fileTag argument is not used for the
    /// lookup.
    /// </summary>
    internal static unsafe void HLSServerPreviewListCallback(_APHLSServer* server, uint fileTag, _SQString* mediaURL, void* context)
    {
        // Without a playlist the notification is dropped; nothing is fetched from the server.
        if (*(int*)((nint)context + 88) != 0)
        {
            APMediaPlaylistSetPreviewListForFile(*(_APMediaPlaylist**)((nint)context + 88), mediaURL, APHLSServerGetPreviewListForFile(server, (uint)(*(int*)((nint)context + 28))));
        }
    }

    internal static unsafe void HLSServerPreviewCallback(_APHLSServer* server, uint fileTag, _SQString* mediaURL, _APMediaPreview* preview, void* context)
    {
        // Reads the same playlist word as the other capture helpers, widened to uint and then used
        // as a pointer.
        uint playlist = (uint)(*(int*)((nint)context + 88));
        if (playlist != 0u)
        {
            APMediaPlaylistSetPreviewForFile((_APMediaPlaylist*)playlist, mediaURL, preview);
        }
    }

    /// <summary>
    /// Placement form: it allocates nothing and ignores the size, returning the caller's buffer so
    /// a constructor can run in place. The other placement overloads in this class behave the same
    /// way.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where, k.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Intentionally empty. _Container_base0 tracks no iterators, so there is nothing to orphan.
    /// </summary>
    internal static unsafe void ContainerOrphanAll(std._Container_base0* self)
    {
    }

    /// <summary>
    /// A DisplayPtr is 8 bytes: the object pointer at 0 and the control block at 4. Only the
    /// control block is released, and an empty pointer has a zero control block, so it needs no
    /// release.
    /// </summary>
    internal static unsafe void DisplayPtrDestroy(std.DisplayPtr* self)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    /// <summary>
    /// A vector's first word is the begin pointer and its second word is the end pointer, one past
    /// the last element.
    /// </summary>
    internal static unsafe std.DisplayPtr* DisplayVectorEnd(std.DisplayVector* self)
    {
        return (std.DisplayPtr*)(*(int*)((nint)self + 4));
    }

    internal static unsafe std.DisplayPtr* DisplayVectorBegin(std.DisplayVector* self)
    {
        return (std.DisplayPtr*)(*(int*)self);
    }

    /// <summary>
    /// All element release and storage freeing is left to DisplayVectorTidy.
    /// </summary>
    internal static unsafe void DisplayVectorDestroy(std.DisplayVector* self)
    {
        DisplayVectorTidy(self);
    }

    /// <summary>
    /// Same 8-byte layout and release rule as DisplayPtrDestroy.
    /// </summary>
    internal static unsafe void ApplicationPtrDestroy(std.ApplicationPtr* self)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    internal static unsafe std.ApplicationPtr* ApplicationVectorEnd(std.ApplicationVector* self)
    {
        return (std.ApplicationPtr*)(*(int*)((nint)self + 4));
    }

    /// <summary>
    /// The const variant reads the same word, so both versions return the same pointer.
    /// </summary>
    internal static unsafe std.ApplicationPtr* ApplicationVectorEndConst(std.ApplicationVector* self)
    {
        return (std.ApplicationPtr*)(*(int*)((nint)self + 4));
    }

    internal static unsafe std.ApplicationPtr* ApplicationVectorBegin(std.ApplicationVector* self)
    {
        return (std.ApplicationPtr*)(*(int*)self);
    }

    internal static unsafe std.ApplicationPtr* ApplicationVectorBeginConst(std.ApplicationVector* self)
    {
        return (std.ApplicationPtr*)(*(int*)self);
    }

    internal static unsafe void ApplicationVectorDestroy(std.ApplicationVector* self)
    {
        ApplicationVectorTidy(self);
    }

    /// <summary>
    /// Hands the buffer over to the caller. The field is zeroed before returning, so a later
    /// CharBufferDestroy does not delete the array now owned by the caller.
    /// </summary>
    internal static unsafe sbyte* CharBufferRelease(msclr.interop.details.char_buffer* self)
    {
        int buffer = *(int*)self;
        *(int*)self = 0;
        return (sbyte*)buffer;
    }

    internal static unsafe sbyte* CharBufferGet(msclr.interop.details.char_buffer* self)
    {
        return (sbyte*)(*(int*)self);
    }

    /// <summary>
    /// Frees with the array delete, which pairs with the NewArray call in CharBufferCreate.
    /// </summary>
    internal static unsafe void CharBufferDestroy(msclr.interop.details.char_buffer* self)
    {
        DeleteArray((void*)(*(int*)self));
    }

    /// <summary>
    /// Allocates _size bytes and stores the pointer in the first word. Returning self lets the call
    /// stand in for a constructor.
    /// </summary>
    internal static unsafe msclr.interop.details.char_buffer* CharBufferCreate(msclr.interop.details.char_buffer* self, uint _size)
    {
        *(int*)self = (int)NewArray(_size);
        return self;
    }

    /// <summary>
    /// Zeroing both words gives an empty shared pointer with no object and no control block, so the
    /// destroy helpers later skip the release.
    /// </summary>
    internal static unsafe std.DisplaySharedPtr* DisplaySharedPtrInit(std.DisplaySharedPtr* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    internal static unsafe std.ApplicationSharedPtr* ApplicationSharedPtrInit(std.ApplicationSharedPtr* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        return self;
    }

    /// <summary>
    /// Releases only the control block at offset 4. The object pointer word is left untouched.
    /// </summary>
    internal static unsafe void DisplaySharedPtrDestroy(std.DisplaySharedPtr* self)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    internal static unsafe void ApplicationSharedPtrDestroy(std.ApplicationSharedPtr* self)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    /// <summary>
    /// The allocator is empty and shares the vector's address, so the vector pointer itself serves
    /// as the allocator pointer.
    /// </summary>
    internal static unsafe std.DisplayAllocator* DisplayVectorGetAllocator(std.DisplayVector* self)
    {
        return (std.DisplayAllocator*)self;
    }

    /// <summary>
    /// Releases the control block of each 8-byte element in [_First, _Last) without freeing the
    /// element storage. The cursor starts at the control-block word, _First+4, and steps 8 bytes at
    /// a time, stopping when cursor minus 4 equals _Last. _Last must therefore be _First plus a
    /// whole number of elements. Example: _First at byte 100 with two elements makes _Last 116;
    /// slots 104 and 112 are read, and the loop stops at 120.
    /// </summary>
    internal static unsafe void DisplayVectorDestroyRange(std.DisplayVector* self, std.DisplayPtr* _First, std.DisplayPtr* _Last)
    {
        // The do-while runs its body before testing, so this check keeps an empty range from
        // touching memory.
        if (_First != _Last)
        {
            std.DisplayPtr* controlBlockSlot = (std.DisplayPtr*)((nint)_First + 4);
            do
            {
                uint controlBlock = (uint)(*(int*)controlBlockSlot);
                if (controlBlock != 0u)
                {
                    SharedControlBlockRelease(controlBlock);
                }
                controlBlockSlot = (std.DisplayPtr*)((nint)controlBlockSlot + 8);
            }
            while ((nint)controlBlockSlot - 4 != (nint)_Last);
        }
    }

    internal static unsafe std.ApplicationAllocator* ApplicationVectorGetAllocator(std.ApplicationVector* self)
    {
        return (std.ApplicationAllocator*)self;
    }

    /// <summary>
    /// Same walk as DisplayVectorDestroyRange, applied to application elements.
    /// </summary>
    internal static unsafe void ApplicationVectorDestroyRange(std.ApplicationVector* self, std.ApplicationPtr* _First, std.ApplicationPtr* _Last)
    {
        if (_First != _Last)
        {
            std.ApplicationPtr* controlBlockSlot = (std.ApplicationPtr*)((nint)_First + 4);
            do
            {
                uint controlBlock = (uint)(*(int*)controlBlockSlot);
                if (controlBlock != 0u)
                {
                    SharedControlBlockRelease(controlBlock);
                }
                controlBlockSlot = (std.ApplicationPtr*)((nint)controlBlockSlot + 8);
            }
            while ((nint)controlBlockSlot - 4 != (nint)_Last);
        }
    }

    /// <summary>
    /// Same empty-allocator rule: the value object's address doubles as the allocator.
    /// </summary>
    internal static unsafe std.DisplayAllocator* DisplayVectorValueGetAllocator(std.DisplayVectorValue* self)
    {
        return (std.DisplayAllocator*)self;
    }

    internal static unsafe std.ApplicationAllocator* ApplicationVectorValueGetAllocator(std.ApplicationVectorValue* self)
    {
        return (std.ApplicationAllocator*)self;
    }

    /// <summary>
    /// Returns the raw object pointer in word 0 without changing the reference count.
    /// </summary>
    internal static unsafe Zaltefen.Native.APApplication* ApplicationPtrGet(std.ApplicationPtr* self)
    {
        return (Zaltefen.Native.APApplication*)(*(int*)self);
    }

    internal static unsafe Zaltefen.Native.APDisplay* DisplayPtrGet(std.DisplayPtr* self)
    {
        return (Zaltefen.Native.APDisplay*)(*(int*)self);
    }

    /// <summary>
    /// Same 8-byte walk as the vector range helpers. The allocator argument is not used.
    /// </summary>
    internal static unsafe void DestroyDisplayRange(std.DisplayPtr* _First, std.DisplayPtr* _Last, std.DisplayAllocator* _Al)
    {
        if (_First != _Last)
        {
            std.DisplayPtr* controlBlockSlot = (std.DisplayPtr*)((nint)_First + 4);
            do
            {
                uint controlBlock = (uint)(*(int*)controlBlockSlot);
                if (controlBlock != 0u)
                {
                    SharedControlBlockRelease(controlBlock);
                }
                controlBlockSlot = (std.DisplayPtr*)((nint)controlBlockSlot + 8);
            }
            while ((nint)controlBlockSlot - 4 != (nint)_Last);
        }
    }

    /// <summary>
    /// Identical walk for application elements. _Al is not read.
    /// </summary>
    internal static unsafe void DestroyApplicationRange(std.ApplicationPtr* _First, std.ApplicationPtr* _Last, std.ApplicationAllocator* _Al)
    {
        if (_First != _Last)
        {
            std.ApplicationPtr* controlBlockSlot = (std.ApplicationPtr*)((nint)_First + 4);
            do
            {
                uint controlBlock = (uint)(*(int*)controlBlockSlot);
                if (controlBlock != 0u)
                {
                    SharedControlBlockRelease(controlBlock);
                }
                controlBlockSlot = (std.ApplicationPtr*)((nint)controlBlockSlot + 8);
            }
            while ((nint)controlBlockSlot - 4 != (nint)_Last);
        }
    }

    /// <summary>
    /// Returns the raw pointer in word 0; the control block is not touched.
    /// </summary>
    internal static unsafe Zaltefen.Native.APDisplay* DisplaySharedPtrGet(std.DisplaySharedPtr* self)
    {
        return (Zaltefen.Native.APDisplay*)(*(int*)self);
    }

    internal static unsafe Zaltefen.Native.APApplication* ApplicationSharedPtrGet(std.ApplicationSharedPtr* self)
    {
        return (Zaltefen.Native.APApplication*)(*(int*)self);
    }

    /// <summary>
    /// Returns its argument unchanged.
    /// </summary>
    internal static unsafe std.DisplayPtr* DisplayPtrAddress(std.DisplayPtr* _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// Releases one element's control block. The allocator is unused and the element's storage is
    /// not freed.
    /// </summary>
    internal static unsafe void DisplayAllocatorDestroy(std.DisplayAllocator* allocator, std.DisplayPtr* _Ptr)
    {
        uint controlBlock = (uint)(*(int*)((nint)_Ptr + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    internal static unsafe std.ApplicationPtr* ApplicationPtrAddress(std.ApplicationPtr* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void ApplicationAllocatorDestroy(std.ApplicationAllocator* allocator, std.ApplicationPtr* _Ptr)
    {
        uint controlBlock = (uint)(*(int*)((nint)_Ptr + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
    }

    /// <summary>
    /// Releases the control block, then frees the 8-byte object itself if bit 0 of flags is set.
    /// Self is returned either way, so after a freeing call the returned pointer must not be used.
    /// </summary>
    internal static unsafe void* DisplayPtrDeletingDestructor(std.DisplayPtr* self, uint flags)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
        if ((flags & 1u) != 0u)
        {
            delete(self, 8u);
        }
        return self;
    }

    /// <summary>
    /// Same two steps as DisplayPtrDeletingDestructor for an application pointer.
    /// </summary>
    internal static unsafe void* ApplicationPtrDeletingDestructor(std.ApplicationPtr* self, uint flags)
    {
        uint controlBlock = (uint)(*(int*)((nint)self + 4));
        if (controlBlock != 0u)
        {
            SharedControlBlockRelease(controlBlock);
        }
        if ((flags & 1u) != 0u)
        {
            delete(self, 8u);
        }
        return self;
    }

    /// <summary>
    /// A null argument is ignored. The memory goes back through free, so the object must come from
    /// a matching C allocation. The capture pointer in word 0 is not released here.
    /// </summary>
    internal static unsafe void APWindowsInputCaptureDestroy(_APWindowsInputCapture* self)
    {
        if (self != null)
        {
            free(self);
        }
    }

    /// <summary>
    /// The wrapped input capture pointer is the first word of the object.
    /// </summary>
    internal static unsafe _APInputCapture* APWindowsInputCaptureGetCapture(_APWindowsInputCapture* self)
    {
        return (_APInputCapture*)(*(int*)self);
    }

    internal static unsafe void* @new(uint size, void* _Where, w.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Stores the float in the encoder's first field as given, without any range check.
    /// </summary>
    internal static unsafe void SQJPEGEncoderSetImageCompression(_SQJPEGEncoder* self, float imageCompression)
    {
        *(float*)self = imageCompression;
    }

    internal static unsafe void* @new(uint size, void* _Where, ai.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint _Size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Reports int.MaxValue as the largest allocation.
    /// </summary>
    internal static int AllocatorMaxSize()
    {
        return int.MaxValue;
    }

    /// <summary>
    /// Uses a plain heap allocation. Unlike AllocateBytesAligned, there is no large-block path and
    /// no zero check.
    /// </summary>
    internal static unsafe void* AllocateBytes(uint _Bytes)
    {
        return @new(_Bytes);
    }

    /// <summary>
    /// Elements are one byte each, so the byte count equals the length.
    /// </summary>
    internal static uint ByteCount(uint _Len)
    {
        return _Len;
    }

    /// <summary>
    /// Intentionally empty, because there is no proxy object to exchange.
    /// </summary>
    internal static unsafe void ContainerSwap(std._Container_base0* self, std._Container_base0* other)
    {
    }

    internal static unsafe void ContainerAllocateProxy(std._Container_base0* self, std._Fake_allocator* allocator)
    {
    }

    /// <summary>
    /// The fake proxy builds nothing and returns self.
    /// </summary>
    internal static unsafe std._Fake_proxy_ptr_impl* FakeProxyCreate(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
    {
        return self;
    }

    internal static unsafe void FakeProxyRelease(std._Fake_proxy_ptr_impl* self)
    {
    }

    /// <summary>
    /// Assignment that copies no bytes; self is returned unchanged.
    /// </summary>
    [SpecialName]
    internal static unsafe std.ou* CopyAssign(std.ou* self, std.ou* other)
    {
        return self;
    }

    /// <summary>
    /// The first word points either at the shared default string or at this field's own string.
    /// While it still points at the default, a new instance is created from value so the default is
    /// never written; otherwise the existing string is overwritten in place.
    /// </summary>
    internal static unsafe void ArenaStringSet(google.protobuf.@internal.ArenaStringPtr* self, std.basic_string* default_value, std.basic_string* value)
    {
        uint current = (uint)(*(int*)self);
        if ((nint)current == (nint)default_value)
        {
            ArenaStringCreateInstance(self, value);
        }
        else
        {
            StringCopyAssign((std.basic_string*)current, value);
        }
    }

    internal static unsafe std.basic_string* ArenaStringGet(google.protobuf.@internal.ArenaStringPtr* self)
    {
        return (std.basic_string*)(*(int*)self);
    }

    /// <summary>
    /// True only while the slot still points at the shared default object.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ArenaStringIsDefault(google.protobuf.@internal.ArenaStringPtr* self, std.basic_string* default_value)
    {
        return *(int*)self == (nint)default_value;
    }

    /// <summary>
    /// Copying a message onto itself is a no-op. Otherwise from's fields are merged into self.
    /// </summary>
    internal static unsafe extensions.core_api.cast_channel.CastMessage* CastMessageCopyFrom(extensions.core_api.cast_channel.CastMessage* self, extensions.core_api.cast_channel.CastMessage* from)
    {
        if (self != from)
        {
            CastMessageMergeFrom(self, from);
        }
        return self;
    }

    /// <summary>
    /// Always returns null, so every caller sees these messages as heap-owned rather than
    /// arena-owned.
    /// </summary>
    internal static unsafe google.protobuf.Arena* CastMessageGetArena(extensions.core_api.cast_channel.CastMessage* self)
    {
        return null;
    }

    /// <summary>
    /// The has-bits word sits at offset 8. Bit 32 marks protocol_version as present.
    /// </summary>
    internal static unsafe void CastMessageSetHasProtocolVersion(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 32;
    }

    /// <summary>
    /// Sets the presence bit together with the value at offset 36, so readers checking bit 32 see
    /// the field as set.
    /// </summary>
    internal static unsafe void CastMessageSetProtocolVersion(extensions.core_api.cast_channel.CastMessage* self, extensions.core_api.cast_channel.CastMessage_ProtocolVersion value)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 32;
        *(int*)((nint)self + 36) = (int)value;
    }

    /// <summary>
    /// Bit 1 marks source_id as present; its string pointer sits at offset 16.
    /// </summary>
    internal static unsafe void CastMessageSetHasSourceId(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 1;
    }

    /// <summary>
    /// Returns the pointer at offset 16 whatever the has-bit says. Presence must be checked
    /// separately through bit 1.
    /// </summary>
    internal static unsafe std.basic_string* CastMessageGetSourceId(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (std.basic_string*)(*(int*)((nint)self + 16));
    }

    /// <summary>
    /// Bit 2 marks destination_id, whose string pointer sits at offset 20.
    /// </summary>
    internal static unsafe void CastMessageSetHasDestinationId(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 2;
    }

    internal static unsafe std.basic_string* CastMessageGetDestinationId(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (std.basic_string*)(*(int*)((nint)self + 20));
    }

    /// <summary>
    /// Bit 4 marks namespace, whose string pointer sits at offset 24.
    /// </summary>
    internal static unsafe void CastMessageSetHasNamespace(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 4;
    }

    internal static unsafe std.basic_string* CastMessageGetNamespace(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (std.basic_string*)(*(int*)((nint)self + 24));
    }

    /// <summary>
    /// Bit 64 marks payload_type, whose value sits at offset 40.
    /// </summary>
    internal static unsafe void CastMessageSetHasPayloadType(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 64;
    }

    /// <summary>
    /// Reads offset 40 even when bit 64 is clear.
    /// </summary>
    internal static unsafe extensions.core_api.cast_channel.CastMessage_PayloadType CastMessageGetPayloadType(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (extensions.core_api.cast_channel.CastMessage_PayloadType)(*(int*)((nint)self + 40));
    }

    internal static unsafe void CastMessageSetPayloadType(extensions.core_api.cast_channel.CastMessage* self, extensions.core_api.cast_channel.CastMessage_PayloadType value)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 64;
        *(int*)((nint)self + 40) = (int)value;
    }

    /// <summary>
    /// Bit 8 marks payload_utf8, whose string sits at offset 28.
    /// </summary>
    internal static unsafe void CastMessageSetHasPayloadUtf8(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 8;
    }

    internal static unsafe std.basic_string* CastMessageGetPayloadUtf8(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (std.basic_string*)(*(int*)((nint)self + 28));
    }

    /// <summary>
    /// Bit 16 marks payload_binary, whose string sits at offset 32.
    /// </summary>
    internal static unsafe void CastMessageSetHasPayloadBinary(extensions.core_api.cast_channel.CastMessage* self)
    {
        *(int*)((nint)self + 8) = *(int*)((nint)self + 8) | 16;
    }

    internal static unsafe std.basic_string* CastMessageGetPayloadBinary(extensions.core_api.cast_channel.CastMessage* self)
    {
        return (std.basic_string*)(*(int*)((nint)self + 32));
    }

    /// <summary>
    /// Takes a reference on the context while holding its lock. It returns the context on success,
    /// or null if the context is null or locking or unlocking fails.
    /// </summary>
    internal static unsafe CastChannelContext* CastChannelContextRetain(CastChannelContext* castChannelContext)
    {
        if (castChannelContext == null)
        {
            return null;
        }
        // The lock object at offset 65828 is retained for the duration of the call. Each return
        // below releases it when it is non-null.
        _SQValue* lockValue = (_SQValue*)SQObjectRetain(*(void**)((nint)castChannelContext + 65828));
        bool locked = CastChannelContextAcquireLockReal(castChannelContext, lockValue);
        if (!locked)
        {
            // Recovery path for a failed first acquire. It runs only when the value at 65788
            // exists but no longer holds a pointer.
            uint weakLock = (uint)(*(int*)((nint)castChannelContext + 65788));
            if (weakLock != 0u && SQValueGetPointer((_SQValue*)weakLock) == null)
            {
                *(int*)((nint)castChannelContext + 65788) = (int)SQValueWithValueAndDestroyCallback(*(void**)((nint)castChannelContext + 65784), null);
                // The old lock word is cleared before it is released, so the field never names a
                // released lock while the release runs.
                int oldLock = *(int*)((nint)castChannelContext + 65784);
                if (oldLock != 0)
                {
                    *(int*)((nint)castChannelContext + 65784) = 0;
                    CastChannelContextLockRelease((void*)oldLock);
                }
                *(int*)((nint)castChannelContext + 65784) = (int)SQValueGetPointer(*(_SQValue**)((nint)castChannelContext + 65788));
                // The acquire is retried once after the rebuild. A second failure falls through to
                // the null return.
                locked = CastChannelContextAcquireLockReal(castChannelContext, lockValue);
            }
            if (!locked)
            {
                if (lockValue != null)
                {
                    SQObjectRelease(lockValue);
                }
                return null;
            }
        }
        // The count at 65824 grows only when it is already positive. A context at zero keeps its
        // zero count but is still returned if unlocking succeeds.
        int retainCount = *(int*)((nint)castChannelContext + 65824);
        if (retainCount > 0)
        {
            *(int*)((nint)castChannelContext + 65824) = retainCount + 1;
        }
        // If unlocking fails the caller gets null, even though the count above may already have
        // been raised.
        if (!CastChannelContextReleaseLockReal(castChannelContext, lockValue))
        {
            if (lockValue != null)
            {
                SQObjectRelease(lockValue);
            }
            return null;
        }
        if (lockValue != null)
        {
            SQObjectRelease(lockValue);
        }
        return castChannelContext;
    }

    /// <summary>
    /// Timer callback that closes the socket set passed as context, if there is one, and then
    /// destroys the timer from inside its own callback.
    /// </summary>
    internal static unsafe void _CastChannelContextCloseSocketSetTimer(_SQTimer* timer, void* context)
    {
        if (context != null)
        {
            SocketSetClose((_SQSocketSet*)context);
        }
        SQTimerDestroy(timer);
    }

    /// <summary>
    /// Feeds the message bytes through the same receive path as socket data, passing no socket set
    /// and tag -1.
    /// </summary>
    internal static unsafe void CastProcessMessage(CastChannelContext* castChannelContext, _SQData* message)
    {
        CastSocketReceiveCallback(null, -1, SQDataGetBytes(message), SQDataGetLength(message), castChannelContext);
    }

    /// <summary>
    /// Send completions are ignored.
    /// </summary>
    internal static unsafe void _CastSocketSendCallback(_SQSocketSet* socketSet, int tag, int sendTag, uint bytesSent, void* context)
    {
    }

    /// <summary>
    /// Drops the reference on the context object that the timer held.
    /// </summary>
    internal static unsafe void _CastChannelContextTimerDestructionCallback(_SQTimer* timer, void* context)
    {
        if (context != null)
        {
            SQObjectRelease(context);
        }
    }

    /// <summary>
    /// Walks the handler list whose head is at offset 65588 and returns the first registration
    /// whose namespace equals ns. It returns null for a null context or when nothing matches.
    /// </summary>
    internal static unsafe CastMessageHandlerCallbackRegistration* CastHasNamespace(CastChannelContext* castChannelContext, _SQString* ns)
    {
        if (castChannelContext == null)
        {
            return null;
        }
        CastMessageHandlerCallbackRegistration* registration = (CastMessageHandlerCallbackRegistration*)(*(int*)((nint)castChannelContext + 65588));
        while (registration != null)
        {
            // Each node links to the next at offset 12, and the link is read before the
            // comparison.
            CastMessageHandlerCallbackRegistration* next = (CastMessageHandlerCallbackRegistration*)(*(int*)((nint)registration + 12));
            std.basic_string* registeredNamespace = (std.basic_string*)(*(int*)registration);
            sbyte* namespaceChars = (sbyte*)registeredNamespace;
            // Small-string rule: a capacity word at offset 20 of 16 or more means the first word
            // points to a heap buffer; otherwise the characters are inline.
            if (16u <= (uint)(*(int*)((nint)registeredNamespace + 20)))
            {
                namespaceChars = (sbyte*)(*(int*)registeredNamespace);
            }
            // A nonzero result from CStringEqualToCString counts as a match.
            if (CStringEqualToCString(namespaceChars, SQStringCString(ns)) != 0)
            {
                return registration;
            }
            registration = next;
        }
        return null;
    }

    /// <summary>
    /// A null context reports Closed, so callers can query status without a null check. The status
    /// word sits at offset 65816.
    /// </summary>
    internal static unsafe CastChannelStatus CastChannelGetStatus(CastChannelContext* castChannelContext)
    {
        if (castChannelContext == null)
        {
            return CastChannelStatus.Closed;
        }
        return (CastChannelStatus)(*(int*)((nint)castChannelContext + 65816));
    }

    /// <summary>
    /// Returns a fixed constant, the same on every call.
    /// </summary>
    internal static int CastGetVersionNumber()
    {
        return 3004000;
    }

    /// <summary>
    /// Returns the index-th 32-bit word with no bounds check. For example, index 2 gives byte
    /// offset 8.
    /// </summary>
    internal static unsafe uint* HasBitsWord(google.protobuf.@internal.HasBits* self, int index)
    {
        return (uint*)(index * 4 + (nint)self);
    }

    /// <summary>
    /// The string is constructed in place at the start of the storage, so the storage address is
    /// the string address.
    /// </summary>
    internal static unsafe std.basic_string* ExplicitlyConstructedGet(google.protobuf.@internal.ExplicitlyConstructed* self)
    {
        return (std.basic_string*)self;
    }

    /// <summary>
    /// Compares against a C string. Its length is counted up to, but not including, the terminator
    /// and passed to TraitsCompare along with this string's size at offset 16.
    /// </summary>
    internal static unsafe int StringCompare(std.basic_string* self, sbyte* _Ptr)
    {
        sbyte* end = _Ptr;
        while (*end != 0)
        {
            end += 1;
        }
        int length = (int)((nint)end - (nint)_Ptr);
        sbyte* chars = (sbyte*)self;
        if (16u <= (uint)(*(int*)((nint)self + 20)))
        {
            chars = (sbyte*)(*(int*)self);
        }
        return TraitsCompare(chars, (uint)(*(int*)((nint)self + 16)), _Ptr, (uint)length);
    }

    /// <summary>
    /// Resolves the inline or heap buffer of both strings by the capacity rule, then compares them
    /// using their stored sizes.
    /// </summary>
    internal static unsafe int StringCompare(std.basic_string* self, std.basic_string* _Right)
    {
        sbyte* rightChars = (sbyte*)_Right;
        if (16u <= (uint)(*(int*)((nint)_Right + 20)))
        {
            rightChars = (sbyte*)(*(int*)_Right);
        }
        sbyte* chars = (sbyte*)self;
        if (16u <= (uint)(*(int*)((nint)self + 20)))
        {
            chars = (sbyte*)(*(int*)self);
        }
        return TraitsCompare(chars, (uint)(*(int*)((nint)self + 16)), rightChars, (uint)(*(int*)((nint)_Right + 16)));
    }

    /// <summary>
    /// Searches for the C string starting at _Off and returns the TraitsFind result, which is
    /// uint.MaxValue when the text is absent.
    /// </summary>
    internal static unsafe uint StringFind(std.basic_string* self, sbyte* _Ptr, uint _Off)
    {
        sbyte* end = _Ptr;
        while (*end != 0)
        {
            end += 1;
        }
        int length = (int)((nint)end - (nint)_Ptr);
        sbyte* chars = (sbyte*)self;
        if (16u <= (uint)(*(int*)((nint)self + 20)))
        {
            chars = (sbyte*)(*(int*)self);
        }
        return TraitsFind(chars, (uint)(*(int*)((nint)self + 16)), _Off, _Ptr, (uint)length);
    }

    /// <summary>
    /// Same search as the C-string overload, but the needle's length comes from its size word
    /// instead of a terminator scan.
    /// </summary>
    internal static unsafe uint StringFind(std.basic_string* self, std.basic_string* _Right, uint _Off)
    {
        sbyte* rightChars = (sbyte*)_Right;
        if (16u <= (uint)(*(int*)((nint)_Right + 20)))
        {
            rightChars = (sbyte*)(*(int*)_Right);
        }
        sbyte* chars = (sbyte*)self;
        if (16u <= (uint)(*(int*)((nint)self + 20)))
        {
            chars = (sbyte*)(*(int*)self);
        }
        return TraitsFind(chars, (uint)(*(int*)((nint)self + 16)), _Off, rightChars, (uint)(*(int*)((nint)_Right + 16)));
    }

    /// <summary>
    /// True when the size word at offset 16 is zero, whatever the capacity.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool StringEmpty(std.basic_string* self)
    {
        return *(int*)((nint)self + 16) == 0;
    }

    internal static unsafe uint StringSize(std.basic_string* self)
    {
        return (uint)(*(int*)((nint)self + 16));
    }

    /// <summary>
    /// Same value as StringSize.
    /// </summary>
    internal static unsafe uint StringLength(std.basic_string* self)
    {
        return (uint)(*(int*)((nint)self + 16));
    }

    /// <summary>
    /// Replaces _Nx characters at _Off with the C string, whose length is measured up to its
    /// terminator.
    /// </summary>
    internal static unsafe std.basic_string* StringReplace(std.basic_string* self, uint _Off, uint _Nx, sbyte* _Ptr)
    {
        sbyte* end = _Ptr;
        while (*end != 0)
        {
            end += 1;
        }
        int length = (int)((nint)end - (nint)_Ptr);
        return StringReplaceChars(self, _Off, _Nx, _Ptr, (uint)length);
    }

    /// <summary>
    /// Measures the C string, then replaces this string's contents with that many characters.
    /// </summary>
    internal static unsafe std.basic_string* StringAssign(std.basic_string* self, sbyte* _Ptr)
    {
        sbyte* end = _Ptr;
        while (*end != 0)
        {
            end += 1;
        }
        int length = (int)((nint)end - (nint)_Ptr);
        return StringAssignChars(self, _Ptr, (uint)length);
    }

    /// <summary>
    /// Self-assignment is a no-op. Otherwise _Right's characters are copied using its stored size,
    /// so embedded zero bytes are copied too.
    /// </summary>
    internal static unsafe std.basic_string* StringCopyAssign(std.basic_string* self, std.basic_string* _Right)
    {
        if (self != _Right)
        {
            sbyte* rightChars = (sbyte*)_Right;
            if (16u <= (uint)(*(int*)((nint)_Right + 20)))
            {
                rightChars = (sbyte*)(*(int*)_Right);
            }
            StringAssignChars(self, rightChars, (uint)(*(int*)((nint)_Right + 16)));
        }
        return self;
    }

    /// <summary>
    /// Frees self's own storage before taking _Right's buffer. Doing it the other way round would
    /// overwrite the old heap pointer and lose it.
    /// </summary>
    internal static unsafe std.basic_string* StringMoveAssign(std.basic_string* self, std.basic_string* _Right)
    {
        if (self != _Right)
        {
            StringTidyDeallocate(self);
            StringTakeContents(self, _Right);
        }
        return self;
    }

    internal static unsafe void StringValueDestroy(std._Compressed_pair* self)
    {
    }

    internal static unsafe void StringStorageDestroy(std._String_val* self)
    {
    }

    internal static unsafe std.allocator* StringGetAllocator(std.basic_string* self)
    {
        return (std.allocator*)self;
    }

    internal static unsafe std.allocator* StringGetAllocatorConst(std.basic_string* self)
    {
        return (std.allocator*)self;
    }

    /// <summary>
    /// Empty-string state: size 0, capacity 15 (the inline buffer holds 15 characters plus a
    /// terminator), and a terminator as the first character.
    /// </summary>
    internal static unsafe void StringTidyInit(std.basic_string* self)
    {
        *(int*)((nint)self + 16) = 0;
        *(int*)((nint)self + 20) = 15;
        *(sbyte*)self = 0;
    }

    /// <summary>
    /// Copies _Right's characters using its stored size. The tag argument only selects this
    /// overload.
    /// </summary>
    internal static unsafe void StringCopyConstruct(std.basic_string* self, std.basic_string* _Right, std._One_then_variadic_args_t tag)
    {
        sbyte* rightChars = (sbyte*)_Right;
        if (16u <= (uint)(*(int*)((nint)_Right + 20)))
        {
            rightChars = (sbyte*)(*(int*)_Right);
        }
        StringAssignChars(self, rightChars, (uint)(*(int*)((nint)_Right + 16)));
    }

    /// <summary>
    /// Same two steps as StringMoveAssign, without the self check.
    /// </summary>
    internal static unsafe void StringMoveConstruct(std.basic_string* self, std.basic_string* _Right, std._Equal_allocators tag)
    {
        StringTidyDeallocate(self);
        StringTakeContents(self, _Right);
    }

    internal static unsafe void StringBufferDestroy(std._String_val._Bxty* self)
    {
    }

    /// <summary>
    /// An offset equal to the size is allowed because it names the end position. Only a larger
    /// offset throws.
    /// </summary>
    internal static unsafe void StringCheckOffset(std._String_val* self, uint _Off)
    {
        if ((uint)(*(int*)((nint)self + 16)) < _Off)
        {
            ThrowStringOutOfRange();
        }
    }

    /// <summary>
    /// Returns the inline buffer address, or the heap pointer when the capacity is 16 or more.
    /// </summary>
    internal static unsafe sbyte* StringStorageData(std._String_val* self)
    {
        sbyte* chars = (sbyte*)self;
        if (16u <= (uint)(*(int*)((nint)self + 20)))
        {
            chars = (sbyte*)(*(int*)self);
        }
        return chars;
    }

    /// <summary>
    /// The allocator is stateless, so copying it does nothing.
    /// </summary>
    internal static unsafe std.allocator* AllocatorCopyConstruct(std.allocator* self, std.allocator* _Al)
    {
        return self;
    }

    internal static unsafe void CharAssign(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Counts bytes up to the first zero. For example, "abc" gives 3.
    /// </summary>
    internal static unsafe uint CharLength(sbyte* _First)
    {
        sbyte* end = _First;
        while (*end != 0)
        {
            end += 1;
        }
        return (uint)(int)((nint)end - (nint)_First);
    }

    /// <summary>
    /// Uses memmove, so the source and destination ranges may overlap.
    /// </summary>
    internal static unsafe sbyte* CharMove(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        memmove(_First1, _First2, _Count);
        return _First1;
    }

    /// <summary>
    /// On a tie _Left is returned; for example, with 5 and 5 the result is _Left.
    /// </summary>
    internal static unsafe uint* MaxOf(uint* _Left, uint* _Right)
    {
        uint* larger;
        if (*_Left >= *_Right)
        {
            larger = _Left;
        }
        else
        {
            larger = _Right;
        }
        return larger;
    }

    internal static unsafe std.allocator* StringValueGetAllocator(std._Compressed_pair* self)
    {
        return (std.allocator*)self;
    }

    internal static unsafe std.allocator* StringValueGetAllocatorConst(std._Compressed_pair* self)
    {
        return (std.allocator*)self;
    }

    internal static unsafe void StringSwapProxy(std.basic_string* self, std.basic_string* _Right)
    {
    }

    /// <summary>
    /// Reports int.MaxValue as the largest string size.
    /// </summary>
    internal static unsafe uint StringMaxSize(std.basic_string* self)
    {
        return 2147483647u;
    }

    /// <summary>
    /// Requests of 4096 bytes or more go to the aligned allocation routine, smaller nonzero sizes
    /// go to the plain heap, and zero returns null without allocating.
    /// </summary>
    internal static unsafe sbyte* CharAllocate(std.allocator* allocator, uint _Count)
    {
        void* buffer;
        if (_Count >= 4096u)
        {
            buffer = AllocateManuallyVectorAligned(_Count);
        }
        else if (_Count != 0u)
        {
            buffer = @new(_Count);
        }
        else
        {
            buffer = null;
        }
        return (sbyte*)buffer;
    }

    internal static unsafe uint AllocatorMaxCount(std.allocator* allocator)
    {
        return uint.MaxValue;
    }

    internal static unsafe std.basic_string* StringForward(std.basic_string* _Arg)
    {
        return _Arg;
    }

    internal static unsafe extensions.core_api.cast_channel.CastMessage* CastMessageForward(extensions.core_api.cast_channel.CastMessage* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// On a tie _Left is returned, matching MaxOf.
    /// </summary>
    internal static unsafe uint* MinOf(uint* _Left, uint* _Right)
    {
        uint* smaller;
        if (*_Right >= *_Left)
        {
            smaller = _Left;
        }
        else
        {
            smaller = _Right;
        }
        return smaller;
    }

    /// <summary>
    /// Returns the index of the first occurrence of the needle at or after _Start_at, or
    /// uint.MaxValue. Example: searching "abcabd" for "abd" from 0 first finds 'a' at 0 but matches
    /// only two characters, then resumes at 1, finds 'a' at 3, matches all three, and returns 3.
    /// </summary>
    internal static unsafe uint TraitsFind(sbyte* _Haystack, uint _Hay_size, uint _Start_at, sbyte* _Needle, uint _Needle_size)
    {
        // The size check runs first, so the subtraction in the second test cannot wrap. A start
        // past the last position where the needle fits means there is no match.
        if (_Needle_size > _Hay_size || _Start_at > _Hay_size - _Needle_size)
        {
            return uint.MaxValue;
        }
        // An empty needle matches at the start position, which the check above keeps within the
        // haystack.
        if (_Needle_size == 0u)
        {
            return _Start_at;
        }
        // One past the last position where the needle can still begin.
        sbyte* searchEnd = _Haystack + (_Hay_size - _Needle_size) + 1;
        sbyte* candidate = _Haystack + _Start_at;
        sbyte firstChar = *_Needle;
        while (true)
        {
            sbyte* match = null;
            // Scans for the needle's first character before comparing the rest.
            for (uint remaining = (uint)(searchEnd - candidate); remaining != 0u; remaining--, candidate++)
            {
                if (*candidate == firstChar)
                {
                    match = candidate;
                    break;
                }
            }
            if (match == null)
            {
                return uint.MaxValue;
            }
            uint matched = 0u;
            while (matched < _Needle_size && match[matched] == _Needle[matched])
            {
                matched++;
            }
            if (matched == _Needle_size)
            {
                return (uint)(int)((nint)match - (nint)_Haystack);
            }
            // After a partial match, the search resumes one character past that candidate.
            candidate = match + 1;
        }
    }

    internal static unsafe std.basic_string* StringMove(std.basic_string* _Val)
    {
        return _Val;
    }

    internal static unsafe std.basic_string* StringForwardValue(std.basic_string* _Val)
    {
        return _Val;
    }

    internal static unsafe std.allocator* AllocatorForward(std.allocator* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void CharPointerDestroy(sbyte** _Obj)
    {
    }

    internal static unsafe std._String_val* StringStorageMove(std._String_val* _Val)
    {
        return _Val;
    }

    internal static unsafe void AllocatorSwap(std.allocator* _Left, std.allocator* _Right)
    {
    }

    internal static unsafe void CharPointerConstruct(sbyte** _Obj, sbyte** value)
    {
        *(int*)_Obj = *(int*)value;
    }

    internal static unsafe void CharPointerMoveConstruct(sbyte** _Obj, sbyte** value)
    {
        *(int*)_Obj = *(int*)value;
    }

    internal static unsafe void AllocatorMoveAssign(std.allocator* _Left, std.allocator* _Right)
    {
    }

    internal static unsafe std._String_val* StringStorageForward(std._String_val* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Elements are single bytes, so the size in bytes equals the count.
    /// </summary>
    internal static uint AllocationSize(uint _Count)
    {
        return _Count;
    }

    /// <summary>
    /// Same size split as CharAllocate: aligned routine from 4096 bytes up, plain heap below, null
    /// for zero.
    /// </summary>
    internal static unsafe void* AllocateBytesAligned(uint _Bytes)
    {
        if (_Bytes >= 4096u)
        {
            return AllocateManuallyVectorAligned(_Bytes);
        }
        if (_Bytes != 0u)
        {
            return @new(_Bytes);
        }
        return null;
    }

    internal static unsafe std.allocator* AllocatorSelectOnCopy(std.allocator* self)
    {
        return self;
    }

    /// <summary>
    /// Returns a pointer to the first occurrence of *_Ch within _Count characters, or null if there
    /// is none. A zero count returns null.
    /// </summary>
    internal static unsafe sbyte* CharFind(sbyte* _First, uint _Count, sbyte* _Ch)
    {
        sbyte target = *_Ch;
        sbyte* current = _First;
        for (uint remaining = _Count; remaining != 0u; remaining--, current++)
        {
            if (*current == target)
            {
                return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Compares as unsigned bytes and returns -1, 0 or 1. For example, byte 200 against 65 returns
    /// 1, although a signed comparison would rank it lower.
    /// </summary>
    internal static unsafe int CharCompare(sbyte* _First1, sbyte* _First2, uint _Count)
    {
        for (uint index = 0u; index < _Count; index++)
        {
            byte left = ((byte*)_First1)[index];
            byte right = ((byte*)_First2)[index];
            if (left < right)
            {
                return -1;
            }
            if (left > right)
            {
                return 1;
            }
        }
        return 0;
    }

    /// <summary>
    /// Zeroes the first word of the buffer union and returns self.
    /// </summary>
    internal static unsafe std._String_val._Bxty* StringBufferInit(std._String_val._Bxty* self)
    {
        *(int*)self = 0;
        return self;
    }
}
