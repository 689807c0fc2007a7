// Stand-in for Unity Analytics (UnityEngine.Cloud.Analytics), with only the members src/ calls:
// every event is printed to standard output and sent nowhere.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Cloud.Analytics
{
	public static class UnityAnalytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder("[Analytics] ").Append(customEventName);
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> pair in eventData)
				{
					sb.Append(' ').Append(pair.Key).Append('=').Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
				}
			}
			Console.WriteLine(sb.ToString());
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData = null, string signature = null)
		{
			Console.WriteLine("[Analytics] Transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency);
		}
	}
}
