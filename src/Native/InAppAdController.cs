// The in-app ad controller: asks the ad service for its ads and shows those not ignored.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zaltefen;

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

	// The image URLs of the ignored ads, kept in the key-value store.
	private const string SQInAppAdIgnoredAdsKey = "IgnoredAds";

	// Raises displayAd for each of the ad service's current ads that is not ignored.
	internal static unsafe void SQInAppAdControllerCheckAds(_SQInAppAdController* controller)
	{
		List<string> ignored = SQKVStoreGetLines(SQInAppAdIgnoredAdsKey);
		var displayAd = (delegate*<_SQInAppAdController*, _SQString*, int, int, _SQString*, _SQString*, void*, void>)controller->displayAd;
		foreach (SQInAppAd ad in SQInAppAdServiceCurrentAds())
		{
			if (ignored.Contains(ad.ImageURL))
			{
				continue;
			}
			_SQString* imageURL = CLRConverters.CLRStringToSQString(ad.ImageURL);
			_SQString* actionURL = CLRConverters.CLRStringToSQString(ad.ActionURL);
			_SQString* title = CLRConverters.CLRStringToSQString(ad.Title);
			displayAd(controller, imageURL, ad.Height, ad.Width, actionURL, title, controller->context);
			SQObjectRelease(imageURL);
			SQObjectRelease(actionURL);
			SQObjectRelease(title);
		}
	}

	internal static unsafe void SQInAppAdControllerIgnoreAd(_SQInAppAdController* controller, _SQString* imageURL)
	{
		List<string> ignored = SQKVStoreGetLines(SQInAppAdIgnoredAdsKey);
		string url = CLRConverters.SQStringToCLRString(imageURL);
		if (!ignored.Contains(url))
		{
			ignored.Add(url);
			SQKVStoreSetLines(SQInAppAdIgnoredAdsKey, ignored);
		}
	}

	internal static unsafe void SQInAppAdControllerClearIgnoredAds(_SQInAppAdController* controller)
	{
		SQKVStoreSetLines(SQInAppAdIgnoredAdsKey, new List<string>());
	}
}
