using System;
using LitJson;

namespace AdFresca
{
	/// <summary>
	/// Provides is a convenience class for building Purchase objects.
	/// </summary>
	public class PurchaseBuilder
	{
		/// <summary>
		/// Fields left unset keep their defaults: null strings and date, and a price of 0.
		/// </summary>
		private Purchase.Type type;
		private string itemId;
		private string currencyCode;
		private double price;
		private DateTime? purchaseDate;
		private string receipt;
		private string receiptSignature;
		private string storeIdentifier;

		/// <summary>
		/// Creates new PurchaseBuilder with required item type.
		/// 
		/// ACTUAL_ITEM - Represents an actual item to be paid for. Uses the default currency code if none is set.
		/// VIRTUAL_ITEM - Represents a virtual item.
		/// </summary>
		public PurchaseBuilder(Purchase.Type type)
		{
			this.Type = type;
		}

		/// <summary>
		/// All setters are private, so values change only through the constructor and the With*
		/// methods. Each With* method returns this so the calls can be chained.
		/// </summary>
		public Purchase.Type Type {

			get {
				return type;
			}

			private set {
				type = value;
			}
		}

		public string ItemId {

			get {
				return itemId;
			}
			
			private set {
				itemId = value;
			}
		}
		
		public string CurrencyCode {

			get {
				return currencyCode;
			}
			
			private set {
				currencyCode = value;
			}
		}
		
		public double Price {

			get {
				return price;
			}
			
			private set {
				price = value;
			}
		}
		
		public DateTime? PurchaseDate {

			get {
				return purchaseDate;
			}
			
			private set {
				purchaseDate = value;
			}
		}
		
		public string Reciept {

			get {
				return receipt;
			}
			
			private set {
				receipt = value;
			}
		}
		
		public string ReceiptSignature {

			get {
				return receiptSignature;
			}
			
			private set {
				receiptSignature = value;
			}
		}
		
		public string StoreIdentifier {

			get {
				return storeIdentifier;
			}
			
			private set {
				storeIdentifier = value;
			}
		}

		/// <summary>
		/// Sets the item's unique identifier.
		/// </summary>
		/// <param name="itemId">A unique ID associated with the item to be sold.</param>
		/// <returns>a reference to this PurchaseBuilder object so that you can continue to call methods</returns>
		public PurchaseBuilder WithItemId(string itemId)
		{
			this.ItemId = itemId;

			return this;
		}

		/// <summary>
		/// Sets the item's currency code.
		/// </summary>
		/// <param name="currencyCode">The three-character <a href="http://en.wikipedia.org/wiki/ISO_4217">ISO 4217</a> currency code associated with the item.</param>
		/// <returns>a reference to this PurchaseBuilder object so that you can continue to call methods</returns>
		public PurchaseBuilder WithCurrencyCode(string currencyCode)
		{
			this.CurrencyCode = currencyCode;

			return this;
		}

		/// <summary>
		/// Sets the item's price.
		/// </summary>
		/// <param name="price">The price of this item.</param>
		/// <returns>a reference to this PurchaseBuilder object so that you can continue to call methods</returns>
		public PurchaseBuilder WithPrice(double price)
		{
			this.Price = price;

			return this;
		}

		/// <summary>
		/// Sets the item's purchase date.
		/// </summary>
		/// <param name="purchaseDate">When current purchase was purchased.</param>
		/// <returns>a reference to this PurchaseBuilder object so that you can continue to call methods</returns>
		public PurchaseBuilder WithPurchaseDate(DateTime? purchaseDate)
		{
			// Null is accepted and passed through to the Purchase as a null date.
			this.PurchaseDate = purchaseDate;
			
			return this;
		}

		/// <summary>
		/// Sets the item's receipt and store information.
		/// </summary>
		/// <param name="receipt">Purchase receipt data.</param>
		/// <param name="receiptSignature">Receipt signature.</param>
		/// <param name="store">Store identifier.</param>
		/// <returns>a reference to this PurchaseBuilder object so that you can continue to call methods</returns>
		public PurchaseBuilder WithReceipt(string receipt, string receiptSignature, string store)
		{
			// The three values are always replaced together. A second call overwrites all three,
			// including with nulls.
			this.Reciept = receipt;
			this.ReceiptSignature = receiptSignature;
			this.StoreIdentifier = store;
			
			return this;
		}

		/// <summary>
		/// Private, so the implicit conversion is the only way to get a Purchase from a builder.
		/// For ACTUAL_ITEM, a null or empty currency code becomes DEFAULT_CURRENCY_CODE. For
		/// example, an ACTUAL_ITEM with only WithPrice(0.99) yields price 0.99 and currency "USD".
		/// A VIRTUAL_ITEM keeps a null currency code.
		/// </summary>
		private Purchase Build()
		{
			if (Type == Purchase.Type.ACTUAL_ITEM) {

				if (CurrencyCode == null || CurrencyCode.Length == 0) {

					// The default is written back into the builder, so the CurrencyCode getter and
					// later conversions also return it.
					CurrencyCode = Purchase.DEFAULT_CURRENCY_CODE;
				}
			}

			return new Purchase(Type, ItemId, CurrencyCode, Price, PurchaseDate, Reciept, ReceiptSignature, StoreIdentifier);
		}

		/// <summary>
		/// <para>Allows current object to be cast implicitly to Purchase. </para>
		/// </summary>
		/// <param name="purchaseBuilder">Referenced PurchaseBuilder</param>
		/// <returns>Built Purchase</returns>
		public static implicit operator Purchase(PurchaseBuilder purchaseBuilder)
		{
			// Every conversion builds a new Purchase from the builder's current values, so a
			// builder can be changed and converted again. Converting a null builder throws
			// NullReferenceException.
			return purchaseBuilder.Build();
		}
	}
}
