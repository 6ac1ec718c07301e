// Stand-in for the ad service: it serves the ads that the ZALTEFEN_ADS setting lists, each
// imageURL|height|width|actionURL|title with ';' between them, and none when the setting is unset.
using System;
using System.Collections.Generic;

internal sealed class SQInAppAd
{
	public string ImageURL, ActionURL, Title;
	public int Height, Width;
}

internal partial class Module1
{
	internal static List<SQInAppAd> SQInAppAdServiceCurrentAds()
	{
		List<SQInAppAd> ads = new List<SQInAppAd>();
		string setting = Environment.GetEnvironmentVariable("ZALTEFEN_ADS");
		if (string.IsNullOrEmpty(setting))
		{
			return ads;
		}
		foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] fields = entry.Split('|');
			ads.Add(new SQInAppAd { ImageURL = fields[0], Height = int.Parse(fields[1]), Width = int.Parse(fields[2]), ActionURL = fields[3], Title = fields[4] });
		}
		return ads;
	}
}
