/*
 * Static hooks for reporting custom and purchase events; both method bodies are empty, so calling
 * them records and sends nothing.
 */
using System.Collections.Generic;

namespace GolfMini
{
	public static class Analytics
	{
		public static HashSet<string> _eventsAlreadySentSinceStartup = new HashSet<string>();


		public static void CustomEvent(string name, IDictionary<string, object> eventData, bool sendOnlyOnceSinceStartup = false)
		{
		}

		public static void PurchaseEvent(string productId, decimal amount, string currencyCode, string receipt = null, string signature = null)
		{
		}
	}
}
