// Stand-in for the Soomla Store plug-in (namespaces Soomla and Soomla.Store): the catalogue types
// src/CashShopAssets.cs fills, SoomlaStore, StoreInventory and StoreEvents, with only the members
// src/ calls. Nothing is ever paid for: StoreInventory.BuyItem ends at once in
// StoreEvents.OnMarketPurchaseCancelled for that item, nothing is granted and no balance grows.
// The events are public static delegate fields, as in Soomla, so that only a test's own call
// (e.g. StoreEvents.OnMarketPurchase(item, "", extra)) can make a purchase succeed.

using System;
using System.Collections.Generic;

namespace Soomla.Store
{
	public interface IStoreAssets
	{
		VirtualGood[] GetGoods();
	}

	public class VirtualCurrency
	{
	}

	public class VirtualCurrencyPack
	{
	}

	public class VirtualCategory
	{
	}

	/// <summary>Bought with real money through the platform store (here: never charged).</summary>
	public class PurchaseWithMarket
	{
		public PurchaseWithMarket(string productId, double price)
		{
		}
	}

	public abstract class PurchasableVirtualItem
	{
		public string ItemId;

		protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseWithMarket purchaseType)
		{
			ItemId = itemId;
		}
	}

	public abstract class VirtualGood : PurchasableVirtualItem
	{
		protected VirtualGood(string name, string description, string itemId, PurchaseWithMarket purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	/// <summary>A good bought once and kept.</summary>
	public class LifetimeVG : VirtualGood
	{
		public LifetimeVG(string name, string description, string itemId, PurchaseWithMarket purchaseType)
			: base(name, description, itemId, purchaseType)
		{
		}
	}

	public static class StoreEvents
	{
		public static Action OnSoomlaStoreInitialized = delegate { };
		public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
		public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
	}

	public static class SoomlaStore
	{
		static IStoreAssets assets;

		public static bool Initialized
		{
			get { return assets != null; }
		}

		/// <summary>Keeps the catalogue and raises OnSoomlaStoreInitialized at once.</summary>
		public static void Initialize(IStoreAssets storeAssets)
		{
			assets = storeAssets;
			Console.WriteLine("[Soomla] store initialised with " + storeAssets.GetGoods().Length + " goods (no billing here)");
			StoreEvents.OnSoomlaStoreInitialized();
		}

		public static void StartIabServiceInBg()
		{
		}

		public static void StopIabServiceInBg()
		{
		}

		internal static PurchasableVirtualItem FindItem(string itemId)
		{
			if (assets == null)
			{
				return null;
			}
			foreach (VirtualGood good in assets.GetGoods())
			{
				if (good != null && good.ItemId == itemId)
				{
					return good;
				}
			}
			return null;
		}
	}

	public static class StoreInventory
	{
		/// <summary>
		/// The store answers unpaid: raises OnMarketPurchaseCancelled at once for the item (null when
		/// the catalogue does not hold it). Nothing is granted.
		/// </summary>
		public static void BuyItem(string itemId)
		{
			PurchasableVirtualItem item = SoomlaStore.FindItem(itemId);
			Console.WriteLine("[Soomla] BuyItem " + itemId + ": no billing here, purchase cancelled");
			StoreEvents.OnMarketPurchaseCancelled(item);
		}
	}
}
