// Members whose issues have not landed yet: each names its group.
using System;

internal partial class Module1
{
	private static Exception Pending(string group) => new NotImplementedException(group);

	// discovery

	// connect
	internal static unsafe void APConnectionControllerClearDeviceErrorState(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerClearRecentDevices(__APConnectionController* controller) => throw Pending("connect");
	internal static unsafe void APConnectionControllerConnectToDevice(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerConnectToDeviceWithAudio(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe __APDevice* APConnectionControllerConnectToDeviceWithCode(__APConnectionController* controller, sbyte* code) => throw Pending("connect");
	internal static unsafe void APConnectionControllerDisconnectAllDevices(__APConnectionController* controller) => throw Pending("connect");
	internal static unsafe void APConnectionControllerDisconnectAudioFromDevice(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerDisconnectFromDevice(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe _SQString* APConnectionControllerErrorMessageForDevice(__APDevice* device, APConnectionControllerErrorType type) => throw Pending("connect");
	internal static unsafe float APConnectionControllerGetVolumeLevel(__APConnectionController* controller) => throw Pending("connect");
	internal static unsafe int APConnectionControllerIsAnyDeviceConnected(__APConnectionController* controller) => throw Pending("connect");
	internal static unsafe void APConnectionControllerRemoveRecentDevice(__APConnectionController* controller, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerSetRecentDevices(__APConnectionController* controller, _SQList* devices) => throw Pending("connect");
	internal static unsafe void APConnectionControllerSetSavedPasswordForDevice(__APConnectionController* controller, _SQString* password, __APDevice* device, bool savePassword) => throw Pending("connect");
	internal static unsafe void APConnectionControllerSetUnderscanForDevice(__APConnectionController* controller, float underscan, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerSetVolumeLevel(__APConnectionController* controller, float volumeLevel) => throw Pending("connect");
	internal static unsafe void APConnectionControllerSetVolumeLevelForDevice(__APConnectionController* controller, float volumeLevel, __APDevice* device) => throw Pending("connect");
	internal static unsafe void APConnectionControllerStoreValueInKVStore(__APConnectionController* controller, _SQString* key, _SQString* value, bool useSecure, bool deferPersist) => throw Pending("connect");
	internal static unsafe _SQString* APConnectionControllerGetValueFromKVStoreAsString(__APConnectionController* controller, _SQString* key, bool useSecure) => throw Pending("connect");
	internal static unsafe sbyte* APRFBase30DecodeIP(sbyte* code) => throw Pending("connect");
	internal static unsafe sbyte* APRFBase30EncodeIP(sbyte* ipAddress) => throw Pending("connect");
	internal static unsafe _SQString* GetIPAddress() => throw Pending("connect");
	internal static unsafe _SQList* APDeviceAppend(_SQList* list, __APDevice* device) => throw Pending("connect");
	internal static unsafe int APDeviceIsConnected(__APDevice* device) => throw Pending("connect");
	internal static unsafe int APDeviceIsConnecting(__APDevice* device) => throw Pending("connect");
	internal static unsafe int APDeviceIsMediaCapable(__APDevice* device) => throw Pending("connect");


	// media
	internal static unsafe void APConnectionControllerClearRecentMediaSources(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe int APConnectionControllerGetIsMediaOnly(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe double APConnectionControllerGetMediaDuration(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe _SQString* APConnectionControllerGetMediaLocation(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe int APConnectionControllerGetPlayPauseStatus(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe _SQArray* APConnectionControllerGetRecentMediaSources(__APConnectionController* controller) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetMediaOnly(__APConnectionController* controller, byte isMedia) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetMediaOnlyLocation(__APConnectionController* controller, _SQString* location) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetMediaPosition(__APConnectionController* controller, double position) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetPlayState(__APConnectionController* controller, byte isPlaying) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetSubtitleLanguage(__APConnectionController* controller, _SQString* language) => throw Pending("media");
	internal static unsafe void APConnectionControllerSetSubtitleState(__APConnectionController* controller, int subtitleOptions) => throw Pending("media");

	// remote
	internal static unsafe void APConnectionControllerDenyRemotePairing(__APConnectionController* controller) => throw Pending("remote");
	internal static unsafe _SQDictionary* APConnectionControllerGetPairedRemotes(__APConnectionController* controller) => throw Pending("remote");
	internal static unsafe bool APConnectionControllerIsRemoteConnected(__APConnectionController* controller) => throw Pending("remote");
	internal static unsafe bool APConnectionControllerIsRemoteEnabled(__APConnectionController* controller) => throw Pending("remote");
	internal static unsafe void APConnectionControllerVerifyRemoteAuthCode(__APConnectionController* controller, _SQString* code) => throw Pending("remote");
	internal static unsafe void APConnectionControllerSetRemoteEnabled(__APConnectionController* controller, bool enable) => throw Pending("remote");
	internal static unsafe void APConnectionControllerUnpairRemote(__APConnectionController* controller, int remoteId) => throw Pending("remote");

	// services
	internal static unsafe void SQInAppAdControllerCheckAds(_SQInAppAdController* controller) => throw Pending("services");
	internal static unsafe void SQInAppAdControllerClearIgnoredAds(_SQInAppAdController* controller) => throw Pending("services");
	internal static unsafe void SQInAppAdControllerIgnoreAd(_SQInAppAdController* controller, _SQString* imageURL) => throw Pending("services");
	internal static unsafe ZaltefenLicense* APConnectionControllerValidateAndReturnLicense(sbyte* key) => throw Pending("services");
	internal static unsafe _SQString* SQWindowsAudioNotificationClientGetZaltefenVADDeviceId(_SQWindowsAudioNotificationClient* client) => throw Pending("services");
	internal static unsafe _SQString* SQWindowsAudioNotificationClientGetDefaultDeviceId(_SQWindowsAudioNotificationClient* client, SQWindowsAudioDeviceType type) => throw Pending("services");
}
