/*
 * Helpers for three kinds of connection: AirPlay media, Cast media and Cast mirroring. Each
 * connection is a raw struct read and written at fixed byte offsets, plus a few pointer identity
 * helpers and an aligned allocator. Setters release the object a field held before, then retain
 * and store the new one, so each field owns one reference. Destroy functions stop the connection,
 * then release or free every held resource, null its field and free the struct. Error handlers and
 * the mirroring timeout leave the Idle and Error states alone; any other state is moved to Error
 * and the connection is stopped.
 */
using System.Security.Cryptography;
using System.Runtime.InteropServices;

internal partial class Module1 {
    /// <summary>
    /// Returns its argument unchanged, like the four helpers after it; they only change how a
    /// pointer is typed, or return it as is.
    /// </summary>
    internal static unsafe std.allocator* UnfancyNode(std.allocator* _Arg) {
        return _Arg;
    }
    internal static unsafe sbyte** AddressOf(sbyte** _Val) {
        return _Val;
    }
    internal static unsafe void* VoidifyIterator(sbyte** _It) {
        return (void*)_It;
    }
    internal static unsafe sbyte** Unfancy(sbyte** _Arg) {
        return _Arg;
    }
    internal static unsafe sbyte** UnfancyMaybeNull(sbyte** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Over-allocates by 35 bytes so that a 32-byte-aligned block of _Bytes still fits, with room
    /// just below it to store the raw pointer for later release.
    /// </summary>
    internal static unsafe void* AllocateManuallyVectorAligned(uint _Bytes) {
        uint blockSize = _Bytes + 35u;
        // Catches uint wraparound: for _Bytes = 4294967290 the sum wraps to 29, which is not
        // greater than _Bytes, so the request is rejected before any allocation.
        if (blockSize <= _Bytes) {
            ThrowBadArrayNewLength();
        }
        void* allocation = @new(blockSize);
        if (allocation != null) {
            // Adding 35 and clearing the low five bits rounds up to a 32-byte boundary at least 4
            // bytes past the raw block. For example, raw 1000 gives 1035, masked to 1024. The raw
            // pointer is then written at 1020, which is still inside the block, so the matching
            // free can recover it.
            void* aligned = (void*)(((uint)allocation + 35u) & 4294967264u);
            *(int*)((nint)aligned - 4) = (int)allocation;
            return aligned;
        }
        // Reached only when @new returned null; if this call returns, the caller gets null.
        _invalid_parameter_noinfo_noreturn();
        return null;
    }
    internal static unsafe long GetTime64(long* _Time) {
        return _time64(_Time);
    }
    /// <summary>
    /// Picks the socket set that control requests go through. When the byte at offset 186 is set,
    /// it uses the client session at offset 192: it asks the session for its control tag and the
    /// socket set for that tag, and reports tag 0 and null if there is no session. Otherwise it
    /// returns the connection's own socket set at offset 32 with the fixed tag 26. outTag is
    /// optional and is filled on every path where it is non-null.
    /// </summary>
    internal static unsafe _SQSocketSet* GetControlSocketSet(_APOAirPlayMediaConnection* self, int* outTag) {
        if (*(byte*)((nint)self + 186) != 0) {
            int tag;
            _SQAirPlayClientSession* session = *(_SQAirPlayClientSession**)((nint)self + 192);
            if (session == null) {
                if (outTag != null) {
                    *outTag = 0;
                }
                return null;
            }
            tag = SQAirPlayClientSessionGetTagForControlRequests(session);
            if (outTag != null) {
                *outTag = tag;
            }
            return SQAirPlayClientSessionGetSocketSetForTag(*(_SQAirPlayClientSession**)((nint)self + 192), tag);
        }
        if (outTag != null) {
            *outTag = 26;
        }
        return *(_SQSocketSet**)((nint)self + 32);
    }
    /// <summary>
    /// Tag 26, the one GetControlSocketSet reports for the connection's own socket set, reads the
    /// V2 state at offset 172. Any other tag reads the state at offset 176.
    /// </summary>
    internal static unsafe _APNCMediaV2State APOAirPlayMediaConnectionGetStateForTag(_APOAirPlayMediaConnection* self, int tag) {
        if (tag == 26) {
            return (_APNCMediaV2State)(*(int*)((nint)self + 172));
        }
        return (_APNCMediaV2State)(*(int*)((nint)self + 176));
    }
    /// <summary>
    /// Stores the server address at offset 0 and the port at offset 8. It also replaces the
    /// resolved address at offset 4 with whatever APOMediaConnectionResolveServerAddress returns.
    /// Both old strings are released first, so calling this again does not leak them.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionSetAddressAndPort(_APOAirPlayMediaConnection* self, _SQString* serverAddress, ushort port) {
        _SQString* resolvedAddress;
        _SQString* currentAddress = *(_SQString**)self;
        if (currentAddress != null) {
            SQObjectRelease(currentAddress);
            *(_SQString**)self = null;
        }
        _SQString* currentResolved = *(_SQString**)((nint)self + 4);
        if (currentResolved != null) {
            SQObjectRelease(currentResolved);
            *(_SQString**)((nint)self + 4) = null;
        }
        if (serverAddress != null) {
            SQObjectRetain(serverAddress);
        }
        *(_SQString**)self = serverAddress;
        *(ushort*)((nint)self + 8) = port;
        // If resolution returns null, the resolved field stays null, since it was cleared above.
        resolvedAddress = APOMediaConnectionResolveServerAddress(serverAddress);
        if (resolvedAddress != null) {
            *(void**)((nint)self + 4) = SQObjectRetain(resolvedAddress);
            SQObjectRelease(resolvedAddress);
        }
    }
    /// <summary>
    /// Clearing pair setup also clears the flags at 184 and 186. That sends SetError and
    /// SetSavedPassword back to the non-V2 state path, and GetControlSocketSet back to the
    /// connection's own socket set.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionSetDoPairSetup(_APOAirPlayMediaConnection* self, [MarshalAs(UnmanagedType.U1)] bool doPairSetup) {
        *(bool*)((nint)self + 185) = doPairSetup;
        if (!doPairSetup) {
            *(sbyte*)((nint)self + 184) = 0;
            *(sbyte*)((nint)self + 186) = 0;
        }
    }
    internal static unsafe void APOAirPlayMediaConnectionSetHasPin(_APOAirPlayMediaConnection* self, [MarshalAs(UnmanagedType.U1)] bool hasPin) {
        *(bool*)((nint)self + 244) = hasPin;
    }
    /// <summary>
    /// The Idle and Error states are ignored, so a second error on an already failed or idle
    /// connection does not stop it again.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionSetError(_APOAirPlayMediaConnection* self) {
        int state = *(int*)((nint)self + 160);
        switch (state) {
        case (int)_APNCMediaState.Idle:
            break;
        case (int)_APNCMediaState.Error:
            break;
        default:
            *(int*)((nint)self + 156) = 3;
            if (*(byte*)((nint)self + 184) != 0) {
                APOAirPlayMediaConnectionSetConnectionV2State(self, _APNCMediaV2State.Error, 26);
            } else {
                APOAirPlayMediaConnectionSetConnectionState(self, _APNCMediaState.Error);
            }
            APOAirPlayMediaConnectionStop(self);
            break;
        }
    }
    /// <summary>
    /// Tolerates null. It calls Stop first, so nothing is running while the resources below are
    /// torn down. Every field is nulled after its release, and the struct itself is freed last.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionDestroy(_APOAirPlayMediaConnection* self) {
        if (self != null) {
            APOAirPlayMediaConnectionStop(self);
            _SQSocketSet* socketSet = *(_SQSocketSet**)((nint)self + 32);
            if (socketSet != null) {
                SocketSetClose(socketSet);
                *(void**)((nint)self + 32) = null;
            }
            _SQTimer* feedbackTimer = *(_SQTimer**)((nint)self + 236);
            if (feedbackTimer != null) {
                SQTimerDestroy(feedbackTimer);
                *(void**)((nint)self + 236) = null;
            }
            void* ntpServer = *(void**)((nint)self + 240);
            if (ntpServer != null) {
                NTPServerDestroy(ntpServer);
                *(void**)((nint)self + 240) = null;
            }
            // The session field is cleared before deregistering. Handlers that run while this code
            // executes, such as SendFeedbackTimerFired, then see null and skip the session.
            _SQAirPlayClientSession* session = *(_SQAirPlayClientSession**)((nint)self + 192);
            if (session != null) {
                *(void**)((nint)self + 192) = null;
                void* handler = *(void**)((nint)self + 196);
                if (handler != null) {
                    SQAirPlayClientSessionDeregisterHandler(session, handler);
                    *(void**)((nint)self + 196) = null;
                }
                // Removes the response observer and callbacks registered with this connection as
                // their context, so the session keeps no pointer to self after self is freed
                // below.
                SQAirPlayClientSessionClearResponseObserverForContext(session, self);
                SQAirPlayClientSessionClearCallbacksForContext(session, self);
                SQAirPlayClientSessionRelease(session);
            }
            void* sessionId = *(void**)((nint)self + 24);
            if (sessionId != null) {
                SQObjectRelease(sessionId);
                *(void**)((nint)self + 24) = null;
            }
            void* photoData = *(void**)((nint)self + 284);
            if (photoData != null) {
                SQObjectRelease(photoData);
                *(void**)((nint)self + 284) = null;
            }
            void* photoMimeType = *(void**)((nint)self + 288);
            if (photoMimeType != null) {
                SQObjectRelease(photoMimeType);
                *(void**)((nint)self + 288) = null;
            }
            void* retainedObject = *(void**)((nint)self + 28);
            if (retainedObject != null) {
                SQObjectRelease(retainedObject);
                *(void**)((nint)self + 28) = null;
            }
            // Releases eight object pointers in two passes. The slot moves 4 bytes each pass. Pass
            // one (slot 124) releases offsets 132, 124, 148 and 140; pass two (slot 128) releases
            // 136, 128, 152 and 144.
            byte* slot = (byte*)self + 124;
            uint remaining = 2u;
            do {
                void* secondObject = *(void**)(slot + 8);
                if (secondObject != null) {
                    SQObjectRelease(secondObject);
                    *(void**)(slot + 8) = null;
                }
                void* firstObject = *(void**)slot;
                if (firstObject != null) {
                    SQObjectRelease(firstObject);
                    *(void**)slot = null;
                }
                void* fourthObject = *(void**)(slot + 24);
                if (fourthObject != null) {
                    SQObjectRelease(fourthObject);
                    *(void**)(slot + 24) = null;
                }
                void* thirdObject = *(void**)(slot + 16);
                if (thirdObject != null) {
                    SQObjectRelease(thirdObject);
                    *(void**)(slot + 16) = null;
                }
                slot = slot + 4;
                remaining = remaining - 1u;
            } while (remaining > 0u);
            // These two buffers are plain heap blocks and are released with free, not
            // SQObjectRelease.
            void* secondBuffer = *(void**)((nint)self + 64);
            if (secondBuffer != null) {
                free(secondBuffer);
                *(void**)((nint)self + 64) = null;
            }
            void* firstBuffer = *(void**)((nint)self + 60);
            if (firstBuffer != null) {
                free(firstBuffer);
                *(void**)((nint)self + 60) = null;
            }
            // The pairing contexts at 52 and 56 and the pin pairing contexts at 120 and 116 each
            // go to their matching destroy function.
            void* pairingContext = *(void**)((nint)self + 52);
            if (pairingContext != null) {
                AirPlayPairingContextDestroy(pairingContext);
                *(void**)((nint)self + 52) = null;
            }
            void* verifyPairingContext = *(void**)((nint)self + 56);
            if (verifyPairingContext != null) {
                AirPlayPairingContextDestroy(verifyPairingContext);
                *(void**)((nint)self + 56) = null;
            }
            void* pinVerifyContext = *(void**)((nint)self + 120);
            if (pinVerifyContext != null) {
                AirPlayPinPairingContextDestroy(pinVerifyContext);
                *(void**)((nint)self + 120) = null;
            }
            void* pinPairingContext = *(void**)((nint)self + 116);
            if (pinPairingContext != null) {
                AirPlayPinPairingContextDestroy(pinPairingContext);
                *(void**)((nint)self + 116) = null;
            }
            void* resolvedAddress = *(void**)((nint)self + 4);
            if (resolvedAddress != null) {
                SQObjectRelease(resolvedAddress);
                *(void**)((nint)self + 4) = null;
            }
            // After this call the pointer is invalid; callers must not use self again.
            free((void*)self);
        }
    }
    internal static unsafe void APOAirPlayMediaConnectionSetLoops(_APOAirPlayMediaConnection* self, [MarshalAs(UnmanagedType.U1)] bool loops) {
        // Writes only when the stored flag differs from the requested value.
        if (*(byte*)((nint)self + 280) != (loops ? 1 : 0)) {
            *(bool*)((nint)self + 280) = loops;
        }
    }
    /// <summary>
    /// Always drops the previous password at offset 16, so passing null simply clears it. A
    /// non-null password is retained and stored, then pushed to the active transport. In session
    /// mode (flag 186) it goes to the client session. Otherwise it goes to the connection's own
    /// socket set, if one exists; with neither, it is only stored.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionSetSavedPassword(_APOAirPlayMediaConnection* self, _SQString* password) {
        int pairingState;
        _SQSocketSet* socketSet;
        _SQAirPlayClientSession* session;
        _SQString* previousPassword = *(_SQString**)((nint)self + 16);
        if (previousPassword != null) {
            SQObjectRelease(previousPassword);
            *(_SQString**)((nint)self + 16) = null;
        }
        if (password != null) {
            SQObjectRetain(password);
            *(_SQString**)((nint)self + 16) = password;
            if (*(byte*)((nint)self + 186) != 0) {
                session = *(_SQAirPlayClientSession**)((nint)self + 192);
                if (session != null) {
                    SQAirPlayClientSessionSetPassword(session, password);
                }
            } else {
                socketSet = *(_SQSocketSet**)((nint)self + 32);
                if (socketSet != null) {
                    if (*(byte*)((nint)self + 184) != 0) {
                        // In V2 mode, a pairing state of 69 or 70 at offset 164 resumes pin pair
                        // setup on tag 26 with the new password.
                        pairingState = *(int*)((nint)self + 164);
                        if (pairingState == 69 || pairingState == 70) {
                            APOMediaConnectionProcessPinPairSetup(self, 0, socketSet, 26);
                        }
                    }
                    // A connection waiting for a password (state NeedsPassword, or 128 at offset
                    // 164) moves to Connecting before the password reaches the socket set. It uses
                    // the V2 or the plain setter, chosen by the flag at 184.
                    if (*(int*)((nint)self + 160) == (int)_APNCMediaState.NeedsPassword || *(int*)((nint)self + 164) == 128) {
                        if (*(byte*)((nint)self + 184) != 0) {
                            APOAirPlayMediaConnectionSetConnectionV2State(self, _APNCMediaV2State.Connecting, 26);
                        } else {
                            APOAirPlayMediaConnectionSetConnectionState(self, _APNCMediaState.Connecting);
                        }
                    }
                    // Reads back the fields just written, so the socket set receives the C string
                    // of the password stored above.
                    SocketSetSetPassword(*(_SQSocketSet**)((nint)self + 32), SQStringCString(*(_SQString**)((nint)self + 16)));
                }
            }
        }
    }
    /// <summary>
    /// Only stores the interval at offset 36; nothing here restarts a timer with it.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionSetConnectionTimeout(_APOAirPlayMediaConnection* self, int interval) {
        *(int*)((nint)self + 36) = interval;
    }
    internal static unsafe float APOAirPlayMediaConnectionGetVolumeLevel(_APOAirPlayMediaConnection* self) {
        return *(float*)((nint)self + 332);
    }
    /// <summary>
    /// Replaces the photo and MIME type at 284 and 288, releasing the old ones first. Destroy
    /// releases whatever is left.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionDisplayPhoto(_APOAirPlayMediaConnection* self, _SQData* photoData, _SQString* mimeType) {
        void* previousMimeType;
        void* previousPhoto = *(void**)((nint)self + 284);
        if (previousPhoto != null) {
            SQObjectRelease(previousPhoto);
            *(void**)((nint)self + 284) = null;
        }
        previousMimeType = *(void**)((nint)self + 288);
        if (previousMimeType != null) {
            SQObjectRelease(previousMimeType);
            *(void**)((nint)self + 288) = null;
        }
        *(void**)((nint)self + 284) = SQObjectRetain(photoData);
        *(void**)((nint)self + 288) = SQObjectRetain(mimeType);
        // The session ID at offset 24 is created only once, so later photos on the same connection
        // reuse it until Destroy releases it.
        if (*(void**)((nint)self + 24) == null) {
            *(_SQString**)((nint)self + 24) = APOAirplayMediaConnectionGenerateSessionID();
        }
        _APOAirPlayMediaConnectionDisplayPhoto(self);
    }
    /// <summary>
    /// Returns the plain connection state at offset 160, the field SetError checks. The V2 states
    /// are kept apart at 172 and 176.
    /// </summary>
    internal static unsafe _APNCMediaState APOAirPlayMediaConnectionGetState(_APOAirPlayMediaConnection* self) {
        return (_APNCMediaState)(*(int*)((nint)self + 160));
    }
    internal static unsafe _APOMediaPlayState APOAirPlayMediaConnectionGetMediaState(_APOAirPlayMediaConnection* self) {
        return (_APOMediaPlayState)(*(int*)((nint)self + 320));
    }
    internal static unsafe _SQString* APOAirPlayMediaConnectionGetServerAddress(_APOAirPlayMediaConnection* self) {
        return *(_SQString**)self;
    }
    internal static unsafe _SQString* APOAirPlayMediaConnectionGetResolvedAddress(_APOAirPlayMediaConnection* self) {
        return *(_SQString**)((nint)self + 4);
    }
    internal static unsafe void APOAirPlayMediaConnectionSetEnableReConnect(_APOAirPlayMediaConnection* self, [MarshalAs(UnmanagedType.U1)] bool enable) {
        *(bool*)((nint)self + 329) = enable;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool APOAirPlayMediaConnectionIsReflectorEndpoint(_APOAirPlayMediaConnection* self) {
        return *(byte*)((nint)self + 256) != 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool APOAirPlayMediaConnectionHasAirPlayPlaybackError(_APOAirPlayMediaConnection* self) {
        return *(byte*)((nint)self + 257) != 0;
    }
    /// <summary>
    /// The timer context is the AirPlay connection. Feedback is sent only while a client session is
    /// set at offset 192, and Destroy clears that field before releasing the session.
    /// </summary>
    internal static unsafe void SendFeedbackTimerFired(_SQTimer* timer, void* context) {
        _SQAirPlayClientSession* session = *(_SQAirPlayClientSession**)((nint)context + 192);
        if (session != null) {
            SQAirplaySessionSendFeedback(session);
        }
    }
    /// <summary>
    /// Rate, duration and position are read as stored doubles at offsets 344, 304 and 312; these
    /// getters do no computation.
    /// </summary>
    internal static unsafe double APOAirPlayMediaConnectionGetRate(_APOAirPlayMediaConnection* self) {
        return *(double*)((nint)self + 344);
    }
    internal static unsafe double APOAirPlayMediaConnectionGetDuration(_APOAirPlayMediaConnection* self) {
        return *(double*)((nint)self + 304);
    }
    internal static unsafe double APOAirPlayMediaConnectionGetPosition(_APOAirPlayMediaConnection* self) {
        return *(double*)((nint)self + 312);
    }
    /// <summary>
    /// Draws 32 bytes from the cryptographic generator. Bytes 0 to 15 become the key and bytes 16
    /// to 31 the IV, so both buffers must hold at least 16 bytes.
    /// </summary>
    internal static unsafe void APOAirPlayMediaConnectionGenerateKeyIV(byte* key, byte* iv) {
        byte[] randomBytes = new byte[32];
        using (RNGCryptoServiceProvider generator = new RNGCryptoServiceProvider()) {
            generator.GetBytes(randomBytes);
        }
        for (int index = 0; index < 16; index++) {
            key[index] = randomBytes[index];
            iv[index] = randomBytes[16 + index];
        }
    }
    internal static unsafe void SocketAcceptCallback(_SQSocketSet* socketSet, int parentTag, int newFd, sockaddr* remoteaddr, void* context) {
    }
    internal static unsafe void SocketSendCompleteCallback(_SQSocketSet* socketSet, int tag, int sendTag, uint bytesSent, void* context) {
    }
    /// <summary>
    /// Placement form: returns _Where as given and ignores size.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where, ac.__clr_placement_new_t placement) {
        return _Where;
    }
    /// <summary>
    /// Same release, retain and store pattern as the AirPlay version, but the port sits at offset 4
    /// and no resolved address is kept.
    /// </summary>
    internal static unsafe void APOCastMediaConnectionSetAddressAndPort(_APOCastMediaConnection* self, _SQString* serverAddress, ushort port) {
        _SQString* currentAddress = *(_SQString**)self;
        if (currentAddress != null) {
            SQObjectRelease(currentAddress);
            *(_SQString**)self = null;
        }
        if (serverAddress != null) {
            SQObjectRetain(serverAddress);
        }
        *(_SQString**)self = serverAddress;
        *(ushort*)((nint)self + 4) = port;
    }
    /// <summary>
    /// The context given to the cast channel is the cast media connection itself, so an application
    /// error becomes a connection error.
    /// </summary>
    internal static unsafe void _APOCastMediaApplicationError(CastChannelContext* castChannelContext, void* context) {
        APOCastMediaConnectionSetError((_APOCastMediaConnection*)context);
    }
    internal static unsafe void APOCastMediaConnectionDestroy(_APOCastMediaConnection* self) {
        // The byte at offset 28 is set before Stop. A Destroy call made while this one is running,
        // for example from inside Stop, returns without doing anything.
        if (self != null && *(byte*)((nint)self + 28) == 0) {
            *(sbyte*)((nint)self + 28) = 1;
            APOCastMediaConnectionStop(self);
            void* headerSettings, mimeType;
            void* subtitleLanguage = *(void**)((nint)self + 116);
            if (subtitleLanguage != null) {
                SQObjectRelease(subtitleLanguage);
            }
            *(void**)((nint)self + 116) = null;
            mimeType = *(void**)((nint)self + 20);
            if (mimeType != null) {
                SQObjectRelease(mimeType);
                *(void**)((nint)self + 20) = null;
            }
            headerSettings = *(void**)((nint)self + 12);
            if (headerSettings != null) {
                APOHTTPHeaderSettingsDestroy(headerSettings);
                *(void**)((nint)self + 12) = null;
            }
            free((void*)self);
        }
    }
    internal static unsafe void APOCastMediaConnectionSetSavedPassword(_APOCastMediaConnection* self, _SQString* password) {
    }
    /// <summary>
    /// Stores the mode at 112 and builds the new language string before releasing the old one, so
    /// the field is never left pointing at a released string.
    /// </summary>
    internal static unsafe void APOCastMediaConnectionSetSubtitleSettings(_APOCastMediaConnection* self, APOCastMediaSubtitleMode subtitleMode, sbyte* lang) {
        *(int*)((nint)self + 112) = (int)subtitleMode;
        _SQString* previousLanguage = *(_SQString**)((nint)self + 116);
        *(_SQString**)((nint)self + 116) = SQStringWithCString(lang, 0u);
        if (previousLanguage != null) {
            SQObjectRelease(previousLanguage);
        }
    }
    internal static unsafe void APOCastMediaConnectionSetMediaType(_APOCastMediaConnection* self, _APOMediaType type) {
        // Writes only when the type changes.
        if (*(int*)((nint)self + 16) != (int)type) {
            *(int*)((nint)self + 16) = (int)type;
        }
    }
    /// <summary>
    /// An equal non-null MIME type keeps the current object and returns early. A different one
    /// replaces it, and null clears the field.
    /// </summary>
    internal static unsafe void APOCastMediaConnectionSetMediaMimeType(_APOCastMediaConnection* self, _SQString* mimeType) {
        void* currentMimeType = *(void**)((nint)self + 20);
        if (mimeType != null) {
            if (currentMimeType != null && SQObjectEquals(currentMimeType, mimeType) != 0) {
                return;
            }
        }
        if (currentMimeType != null) {
            SQObjectRelease(currentMimeType);
            *(void**)((nint)self + 20) = null;
        }
        if (mimeType != null) {
            *(void**)((nint)self + 20) = SQObjectRetain(mimeType);
        }
    }
    internal static unsafe _APNCMediaState APOCastMediaConnectionGetState(_APOCastMediaConnection* self) {
        return (_APNCMediaState)(*(int*)((nint)self + 32));
    }
    internal static unsafe _APOMediaPlayState APOCastMediaConnectionGetMediaState(_APOCastMediaConnection* self) {
        return (_APOMediaPlayState)(*(int*)((nint)self + 104));
    }
    internal static unsafe _SQString* APOCastMediaConnectionGetServerAddress(_APOCastMediaConnection* self) {
        return *(_SQString**)self;
    }
    internal static unsafe _SQString* APOCastMediaConnectionGetMediaURL(_APOCastMediaConnection* self) {
        return *(_SQString**)((nint)self + 48);
    }
    internal static unsafe void* APOCastMediaConnectionGetCastChannelContext(_APOCastMediaConnection* self) {
        return *(void**)((nint)self + 8);
    }
    /// <summary>
    /// Loads the media with a flag of 1, starting from the position stored at offset 56; a null
    /// connection is ignored.
    /// </summary>
    internal static unsafe void APOCastMediaConnectionStartPlaying(_APOCastMediaConnection* self) {
        if (self != null) {
            APOCastMediaConnectionLoadMedia(self, 1, *(double*)((nint)self + 56));
        }
    }
    internal static unsafe void APOCastMediaConnectionSetLoops(_APOCastMediaConnection* self, [MarshalAs(UnmanagedType.U1)] bool loops) {
        if (*(byte*)((nint)self + 108) != (loops ? 1 : 0)) {
            *(bool*)((nint)self + 108) = loops;
        }
    }
    internal static unsafe double APOCastMediaConnectionGetRate(_APOCastMediaConnection* self) {
        return *(double*)((nint)self + 96);
    }
    internal static unsafe double APOCastMediaConnectionGetDuration(_APOCastMediaConnection* self) {
        return *(double*)((nint)self + 80);
    }
    internal static unsafe double APOCastMediaConnectionGetPosition(_APOCastMediaConnection* self) {
        return *(double*)((nint)self + 88);
    }
    internal static unsafe void* @new(uint size, void* _Where, ab.__clr_placement_new_t placement) {
        return _Where;
    }
    /// <summary>
    /// Mirrors the AirPlay SetError: Idle and Error are left alone, and any other state stores 3 at
    /// offset 296, moves to Error and stops. The timeout handler below stores 1 in the same field
    /// instead.
    /// </summary>
    internal static unsafe void APOCastMirroringConnectionSetError(_APOCastMirroringConnection* self) {
        int state = *(int*)((nint)self + 300);
        switch (state) {
        case (int)APNCCastMirroringState.Idle:
            break;
        case (int)APNCCastMirroringState.Error:
            break;
        default:
            *(int*)((nint)self + 296) = 3;
            APOCastMirroringConnectionSetConnectionState(self, APNCCastMirroringState.Error);
            APOCastMirroringConnectionStop(self);
            break;
        }
    }
    /// <summary>
    /// Stops first, then disconnects the cast channel at 224, releases the server address and
    /// destroys the header settings. The struct is freed last.
    /// </summary>
    internal static unsafe void APOCastMirroringConnectionDestroy(_APOCastMirroringConnection* self) {
        if (self != null) {
            APOCastMirroringConnectionStop(self);
            void* headerSettings;
            _SQString* serverAddress;
            CastChannelContext* castChannelContext = *(CastChannelContext**)((nint)self + 224);
            if (castChannelContext != null) {
                CastStopAndDisconnect(castChannelContext, 0, 0, 0);
                *(void**)((nint)self + 224) = null;
            }
            serverAddress = *(_SQString**)self;
            if (serverAddress != null) {
                SQObjectRelease(serverAddress);
                *(_SQString**)self = null;
            }
            headerSettings = *(void**)((nint)self + 24);
            if (headerSettings != null) {
                APOHTTPHeaderSettingsDestroy(headerSettings);
                *(void**)((nint)self + 24) = null;
            }
            free((void*)self);
        }
    }
    internal static unsafe void APOCastMirroringConnectionSetSavedPassword(_APOCastMirroringConnection* self, _SQString* password) {
    }
    /// <summary>
    /// The context is the mirroring connection. Packets go through its UDP server at 204 to the
    /// address stored inline at 208. The length passed is 16 bytes, so the stored address must fit
    /// that size.
    /// </summary>
    internal static unsafe int CastMirroringSendPacketCallback(void* context, byte* bytes, uint length) {
        return SQUDPServerSendTo(*(_SQUDPServer**)((nint)context + 204), bytes, length, (sockaddr*)((nint)context + 208), 16);
    }
    /// <summary>
    /// Under the critical section at offset 176, resets the field at 200 from 3 to 0 and signals
    /// the condition at 136, waking whichever thread waits on it. Any other value at 200 is left
    /// unchanged.
    /// </summary>
    internal static unsafe void CastMirroringOutputBufferTickler(_SQUDPServer* udpServer, void* context) {
        void* criticalSection = (void*)((nint)context + 176);
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
        if (*(int*)((nint)context + 200) == 3) {
            *(int*)((nint)context + 200) = 0;
        }
        _SQConditionSignal((_SQCondition*)((nint)context + 136));
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)criticalSection);
    }
    /// <summary>
    /// Queues the frame on the audio source at 240 under the same lock the tickler uses, then
    /// signals the condition at 96. Holding the lock keeps the queue update and the wake-up
    /// together.
    /// </summary>
    internal static unsafe void APOCastMirroringConnectionSendAudioFrame(_APOCastMirroringConnection* self, byte* bitstream, uint bitstreamLength, timeval* captureTime) {
        EnterCriticalSection((_RTL_CRITICAL_SECTION*)((nint)self + 176));
        CastRTPSourceAddFrameToQueue(*(void**)((nint)self + 240), bitstream, bitstreamLength, captureTime, 1);
        _SQConditionSignal((_SQCondition*)((nint)self + 96));
        LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((nint)self + 176));
    }
    internal static unsafe int APOCastMirroringConnectionGetAudioEnabled(_APOCastMirroringConnection* self) {
        return *(int*)((nint)self + 12);
    }
    internal static unsafe void APOCastMirroringConnectionSetAudioEnabled(_APOCastMirroringConnection* self, int enabled) {
        *(int*)((nint)self + 12) = enabled;
    }
    internal static unsafe int APOCastMirroringConnectionGetVideoEnabled(_APOCastMirroringConnection* self) {
        return *(int*)((nint)self + 16);
    }
    internal static unsafe void APOCastMirroringConnectionSetIsAudioOnly(_APOCastMirroringConnection* self, [MarshalAs(UnmanagedType.U1)] bool isAudioOnly) {
        *(bool*)((nint)self + 20) = isAudioOnly;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool APOCastMirroringConnectionGetIsAudioOnly(_APOCastMirroringConnection* self) {
        return *(byte*)((nint)self + 20) != 0;
    }
    /// <summary>
    /// A null connection reports Idle, not a read through null.
    /// </summary>
    internal static unsafe APNCCastMirroringState APOCastMirroringConnectionGetState(_APOCastMirroringConnection* self) {
        if (self == null) {
            return APNCCastMirroringState.Idle;
        }
        return (APNCCastMirroringState)(*(int*)((nint)self + 300));
    }
    internal static unsafe _SQString* APOCastMirroringConnectionGetServerAddress(_APOCastMirroringConnection* self) {
        return *(_SQString**)self;
    }
    internal static unsafe byte APOCastMirroringConnectionGetIsOverscanned(_APOCastMirroringConnection* self) {
        return *(byte*)((nint)self + 284);
    }
    internal static unsafe void* APOCastMirroringConnectionGetCastChannelContext(_APOCastMirroringConnection* self) {
        return *(void**)((nint)self + 224);
    }
    internal static unsafe void APOCastMirroringConnectionSetConnectionTimeout(_APOCastMirroringConnection* self, int interval) {
        *(int*)((nint)self + 260) = interval;
    }
    internal static unsafe void APOCastMirroringConnectionSendKeepAlive(_APOCastMirroringConnection* self) {
    }
    /// <summary>
    /// Reports 0 when no video source is set at offset 244.
    /// </summary>
    internal static unsafe double APOCastMirroringConnectionGetVideoOutputBufferFill(_APOCastMirroringConnection* self) {
        void* videoSource = *(void**)((nint)self + 244);
        if (videoSource != null) {
            return CastRTPSourceStreamGetOutputBufferFill(videoSource);
        }
        return 0d;
    }
    /// <summary>
    /// Connected, Idle and Error are left alone. Any other state stores 1 at offset 296, moves to
    /// Error and stops the connection.
    /// </summary>
    internal static unsafe void ConnectionTimeoutTimerFired(_SQTimer* timer, void* context) {
        int state = *(int*)((nint)context + 300);
        switch (state) {
        case (int)APNCCastMirroringState.APNCCastMirroringStateConnected:
            break;
        case (int)APNCCastMirroringState.Idle:
            break;
        case (int)APNCCastMirroringState.Error:
            break;
        default:
            *(int*)((nint)context + 296) = 1;
            APOCastMirroringConnectionSetConnectionState((_APOCastMirroringConnection*)context, APNCCastMirroringState.Error);
            APOCastMirroringConnectionStop((_APOCastMirroringConnection*)context);
            break;
        }
        // Whatever the state, the timeout timer at 264 is destroyed and its field cleared inside
        // its own callback.
        _SQTimer* timeoutTimer = *(_SQTimer**)((nint)context + 264);
        if (timeoutTimer != null) {
            SQTimerDestroy(timeoutTimer);
            *(void**)((nint)context + 264) = null;
        }
    }
}
