/*
 * Declares the public enums and the callback interface through which the native connection
 * controller reports device, media, remote, audio-device and licence events to the library's
 * caller. The Module1 dispatchers convert native values into these types before they invoke the
 * interface.
 */
using System.Collections.Generic;
using Zaltefen;

namespace AirParrotNative
{
    /// <summary>
    /// ConnectionControllerDisplayError maps each native error type onto one of these members. A
    /// native value it has no case for arrives as the unknown member.
    /// </summary>
    public enum APNativeControllerErrorType
    {
        APNativeControllerErrorTypeNoError,
        APNativeControllerErrorTypeUnknown,
        APNativeControllerErrorTypeDeviceAlreadyInUse,
        APNativeControllerErrorTypeFailedToConnect,
        APNativeControllerErrorTypeFailedToQuickConnect,
        APNativeControllerErrorTypeAudioConnectionFailed,
    }

    /// <summary>
    /// DispatchStatusUpdate casts the native state by numeric value, so these members must keep the
    /// native numbering.
    /// </summary>
    public enum APMediaPlayState { Unknown, Loading, Playing, Paused, Stopped, Error }

    public enum SQWCaptureType { SQWCaptureDisplay, SQWCaptureExtDisplay, SQWCaptureRect, SQWCaptureWindow, SQWCaptureApp }

    // Handed in by the library's caller through AirParrotNative.SetNativeCallback.
    public interface IAirParrotNativeCallback
    {
        void APNativeDidUpdateAvailableDeviceListCallback();
        void APNativeDidConnectCallback(SQMDNSService device);
        void APNativeDidDisconnectCallback(SQMDNSService device);
        void APNativeWantsPasswordCallback(SQMDNSService device);
        void APNativeDisplayErrorCallback(string message, APNativeControllerErrorType type, SQMDNSService device);
        /// <summary>
        /// The list is built in native order, and it is empty when the native list pointer is null.
        /// </summary>
        void APNativeSaveRecentDevicesCallback(List<SQMDNSService> recentDevices);
        void APNativeDidUpdateStatusCallback(bool hasPlayPauseStatus, bool playing, bool hasMediaDurationAndPosition, double mediaDuration, double mediaPosition, APMediaPlayState mediaState);
        void APNativeHasStatsCallback(string stats);
        void APNativeLostContentCallback(string message);
        void APNativeRemoteAuthorization(string remoteName, int remoteId);
        void APNativeRemoteDidConnect(string remoteName, int remoteId);
        void APNativeRemoteDidDisconnect(int remoteId);
        void APNativeDisplayAd(string imageURL, int imageHeight, int imageWidth, string actionURL, string title);
        void APNativeAudioZaltefenVADDeviceAddedCallback();
        void APNativeAudioZaltefenVADDeviceRemovedCallback();
        void APNativeInvalidateTrial();
        void APNativeLicenseClearErrorMessage();
        void APNativeLicenseForWrongOS();
        void APNativeLicenseForWrongProduct();
        void APNativeLicenseForWrongVersion();
    }
}
