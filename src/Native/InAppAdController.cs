// The in-app ad controller: asks the ad service for its ads and shows those not ignored.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _SQInAppAdController
{
	public void* displayAd; // delegate*<_SQInAppAdController*, _SQString*, int, int, _SQString*, _SQString*, void*, void>
	public void* context;
}

internal partial class Module1
{
	internal static unsafe _SQInAppAdController* SQInAppAdControllerCreate(delegate*<_SQInAppAdController*, _SQString*, int, int, _SQString*, _SQString*, void*, void> displayAd, void* context)
	{
		_SQInAppAdController* controller = (_SQInAppAdController*)malloc((uint)sizeof(_SQInAppAdController));
		controller->displayAd = displayAd;
		controller->context = context;
		return controller;
	}
}
