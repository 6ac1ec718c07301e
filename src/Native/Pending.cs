// Members whose issues have not landed yet: each names its group.
using System;

internal partial class Module1
{
	private static Exception Pending(string group) => new NotImplementedException(group);

	// discovery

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

	// services
}
