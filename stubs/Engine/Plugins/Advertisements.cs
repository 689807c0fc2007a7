// Stand-in for Unity Ads (UnityEngine.Advertisements), with only the members src/ calls. An ad is
// always ready; Show prints the zone and calls resultCallback at once with ShowResult.Finished.

using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Finished
	}

	public class ShowOptions
	{
		public bool pause;
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isReady(string zoneId = null)
		{
			return true;
		}

		public static void Show(string zoneId = null, ShowOptions options = null)
		{
			Console.WriteLine("[Ads] showing an ad in zone " + zoneId + ": finished");
			if (options != null && options.resultCallback != null)
			{
				options.resultCallback(ShowResult.Finished);
			}
		}
	}
}
