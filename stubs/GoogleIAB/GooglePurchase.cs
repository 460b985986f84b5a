// Stand-in for Prime31's GooglePurchase and GoogleSkuInfo: a purchase made in the stand-in store, and a listed product.
using System.Collections.Generic;

public class GooglePurchase
{
	static int orders;

	public string productId { get; private set; }
	public string orderId { get; private set; }
	public string originalJson { get; private set; }
	// The stand-in store has no signing key.
	public string signature { get; private set; }

	public GooglePurchase(string sku)
	{
		productId = sku;
		orderId = "standin." + (++orders);
		signature = string.Empty;
		originalJson = MiniJSON.Json.Serialize(new Dictionary<string, object>
		{
			{ "orderId", orderId }, { "productId", sku }, { "purchaseState", 0 }, { "purchaseToken", orderId }
		});
	}
}

public class GoogleSkuInfo
{
	public string productId { get; private set; }

	public GoogleSkuInfo(string sku)
	{
		productId = sku;
	}
}
