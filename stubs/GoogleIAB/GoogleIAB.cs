// Stand-in for Prime31's GoogleIAB (Google Play billing): the products asked for are listed, nothing is owned,
// and a purchase fails as unpaid unless a test has called MarkPaidForTest for that sku.
// Answers come one frame later through the GoogleIABManager events, as the store's messages do.
using System.Collections.Generic;

public static class GoogleIAB
{
	static readonly Dictionary<string, GooglePurchase> owned = new Dictionary<string, GooglePurchase>();
	static readonly List<string> paid = new List<string>();
	static bool logging;

	// Only a test calls this (never the game or the host): the next purchase of this sku is paid.
	public static void MarkPaidForTest(string sku)
	{
		paid.Add(sku);
	}

	public static void enableLogging(bool shouldEnable)
	{
		logging = shouldEnable;
	}

	public static void init(string publicKey)
	{
		GoogleIABManager.Post(() => GoogleIABManager.Raise(GoogleIABManager.billingSupportedEvent));
	}

	public static void queryInventory(string[] skus)
	{
		var purchases = new List<GooglePurchase>(owned.Values);
		var skuInfos = new List<GoogleSkuInfo>();
		foreach (string sku in skus ?? new string[0])
			skuInfos.Add(new GoogleSkuInfo(sku));
		GoogleIABManager.Post(() =>
		{
			if (GoogleIABManager.queryInventorySucceededEvent != null)
				GoogleIABManager.queryInventorySucceededEvent(purchases, skuInfos);
		});
	}

	public static void purchaseProduct(string sku)
	{
		string error = null;
		GooglePurchase purchase = null;
		if (owned.ContainsKey(sku))
			error = "Unable to buy item (response:7:Item Already Owned)";
		else if (!paid.Remove(sku))
			error = "Unable to buy item (response:1:User canceled)";
		else
			owned[sku] = purchase = new GooglePurchase(sku);

		GoogleIABManager.Post(() =>
		{
			if (error != null)
			{
				if (logging)
					UnityEngine.Debug.Log("GoogleIAB: " + error);
				GoogleIABManager.Raise(GoogleIABManager.purchaseFailedEvent, error);
				return;
			}
			if (GoogleIABManager.purchaseCompleteAwaitingVerificationEvent != null)
				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent(purchase.originalJson, purchase.signature);
			GoogleIABManager.Raise(GoogleIABManager.purchaseSucceededEvent, purchase);
		});
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase;
		if (sku != null && owned.TryGetValue(sku, out purchase))
		{
			owned.Remove(sku);
			GoogleIABManager.Post(() => GoogleIABManager.Raise(GoogleIABManager.consumePurchaseSucceededEvent, purchase));
		}
		else
		{
			GoogleIABManager.Post(() => GoogleIABManager.Raise(GoogleIABManager.consumePurchaseFailedEvent, "Error consuming purchase (response:8:Item not owned)"));
		}
	}
}
