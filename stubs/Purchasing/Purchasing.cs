// Stand-in for Unity IAP (UnityEngine.Purchasing) and the app store behind it: initialization
// lists the configured products with the prices of the stand-in store's own catalogue, and every
// purchase answers unpaid (OnPurchaseFailed). Only a test's own call (PayNextPurchase) makes the
// next purchase pay; no product has a receipt unless so paid.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable, Subscription }

	public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

	public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

	public enum PurchaseProcessingResult { Complete, Pending }

	public class ProductMetadata
	{
		/// <summary>
		/// Only the price text is given here; Unity IAP's metadata also carries the localized
		/// title, description, decimal price and currency code.
		/// </summary>
		public string localizedPriceString { get; internal set; }
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public bool hasReceipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal List<Product> products = new List<Product>();

		public Product WithID(string id) { return products.Find(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder
	{
		internal List<ProductDefinition> products = new List<ProductDefinition>();

		/// <summary>
		/// The purchasing modules are ignored here, while in Unity IAP they choose which store the
		/// builder works with.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition { id = id, type = type });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			// The listener's OnInitialized runs before Initialize returns, unlike Unity IAP, which
			// initializes asynchronously and calls back later.
			new StandInStore(listener, builder);
		}
	}

	/// <summary>The app store's stand-in.</summary>
	class StandInStore : IStoreController, IExtensionProvider
	{
		/// <summary>The store's own catalogue: product id, price.</summary>
		static readonly Dictionary<string, string> catalogue = new Dictionary<string, string> {
			{ "com.example.fourblocks.credits1", "$0.99" },
			{ "com.example.fourblocks.credits2", "$2.49" },
			{ "com.example.fourblocks.credits3", "$4.99" },
			{ "com.example.fourblocks.pro", "$2.99" },
		};

		static bool payNextPurchase;

		IStoreListener listener;
		ProductCollection collection = new ProductCollection();

		/// <summary>A test's own call: the next purchase is paid.</summary>
		internal static void PayNextPurchase() { payNextPurchase = true; }

		internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
		{
			this.listener = listener;
			foreach (ProductDefinition definition in builder.products) {
				string price;
				bool listed = catalogue.TryGetValue(definition.id, out price);
				collection.products.Add(new Product { definition = definition, availableToPurchase = listed, metadata = new ProductMetadata { localizedPriceString = listed ? price : "" } });
			}
			listener.OnInitialized(this, this);
		}

		public ProductCollection products { get { return collection; } }

		public void InitiatePurchase(string productId)
		{
			Product product = collection.WithID(productId);
			if (product == null || !product.availableToPurchase) {
				Debug.Write("store: " + productId + " unavailable");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
			} else if (payNextPurchase) {
				payNextPurchase = false;
				product.hasReceipt = true;
				Debug.Write("store: " + productId + " paid");
				// The result of ProcessPurchase is ignored here; Unity IAP keeps a purchase
				// answered Pending and delivers it again until ConfirmPendingPurchase, which this
				// controller lacks.
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			} else {
				Debug.Write("store: " + productId + " not paid");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}
	}
}
