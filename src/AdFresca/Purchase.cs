using System;
using LitJson;

namespace AdFresca
{
	/// <summary>
	/// Represents a purchase for the AdFresca SDK.
	/// </summary>
	/// <description>
	/// The purchase is passed to the native plugin as JSON.
	/// 
	/// You can choose one of the two attribute types when creating a purchase item:
	/// 
	/// ACTUAL_ITEM - Represents an actual item to be paid for.
	/// VIRTUAL_ITEM - Represents a virtual item.
	/// </description>
	public class Purchase
	{
		/// <summary>
		/// The three-character <a href="http://en.wikipedia.org/wiki/ISO_4217">ISO 4217</a> currency code used for actual items when none is given.
		/// </summary>
		public static readonly string DEFAULT_CURRENCY_CODE = "USD";

		/// <summary>
		/// <para>
		/// Purchase transaction type.
		/// </para>
		/// An enum that defines the type of purchased item.
		/// </summary>
		public enum Type {

			/// <summary>
			/// These values go into the JSON given to the native plugin, so renumbering them
			/// changes what it receives.
			/// </summary>
			ACTUAL_ITEM = 1,
			VIRTUAL_ITEM = 2
		}

		/// <summary>
		/// JsonMapper serializes the public fields, and their names become the JSON keys. Renaming
		/// a field changes the payload that LogPurchase sends.
		/// </summary>
		public Purchase.Type type;
		
		/// <summary>
		/// A unique ID associated with the item to be sold.
		/// </summary>
		public string itemId;
		
		/// <summary>
		/// The currency code associated with the purchase.
		/// </summary>
		public string currencyCode;
		
		/// <summary>
		/// The price of the item.
		/// </summary>
		public double price;
		
		/// <summary>
		/// The time when this purchase was made.
		/// </summary>
		public DateTime? purchaseDate;

		/// <summary>
		/// The purchase receipt data.
		/// </summary>
		public string receipt;
		
		/// <summary>
		/// The receipt signature.
		/// </summary>
		public string receiptSignature;
		
		/// <summary>
		/// Identifies the store that is selling the item.
		/// </summary>
		public string storeIdentifier;

		/// <summary>
		/// Stores every value as given. The default currency is applied only by PurchaseBuilder, so
		/// a Purchase built here can carry a null currency code even for ACTUAL_ITEM.
		/// </summary>
		public Purchase(Purchase.Type type, string itemId, string currencyCode, double price, DateTime? purchaseDate,
			string receipt, string receiptSignature, string storeIdentifier)
		{
			this.type = type;
			this.itemId = itemId;
			this.currencyCode = currencyCode;
			this.price = price;
			this.purchaseDate = purchaseDate;
			this.receipt = receipt;
			this.receiptSignature = receiptSignature;
			this.storeIdentifier = storeIdentifier;
		}

		public override string ToString()
		{
			// Returns JSON rather than a readable description, because AndroidPlugin.LogPurchase
			// sends this string to the native plugin.
			return JsonMapper.ToJson(this);
		}
	}
}
