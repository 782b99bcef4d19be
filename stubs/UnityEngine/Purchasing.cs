// Stand-in for Unity IAP (UnityEngine.Purchasing, UnityEngine.Purchasing.Security): a billing stand-in whose
// products take title, description and price from store_catalogue.json. A purchase fails (OnPurchaseFailed)
// unless a test set StoreStandIn.Paid; a paid one runs 30 days and shows in a Base64(UTF-8 JSON) receipt
// {"store": "stand-in", "purchases": [{productId, transactionId, purchaseDate, expirationDate}]} (epoch seconds).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine.Purchasing.Security;

namespace UnityEngine.Purchasing
{
    public static class StoreStandIn
    {
        static bool paid;
        // Purchases exist only while the store is paid: setting false (as EngineRuntime.Reset does) forgets them.
        public static bool Paid { get => paid; set { paid = value; if (!value) purchases.Clear(); } }
        internal sealed class Purchase { public string productId, transactionId; public long purchaseDate, expirationDate; }
        internal static readonly List<Purchase> purchases = new List<Purchase>();

        internal static string Receipt(string productId) => Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new
        {
            store = "stand-in",
            purchases = purchases.Where(p => productId == null || p.productId == productId)
                .Select(p => new { p.productId, p.transactionId, p.purchaseDate, p.expirationDate })
        })));

        internal static JsonElement? CatalogueEntry(string id)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "store_catalogue.json");
            if (!File.Exists(path)) return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(path));
            return doc.RootElement.GetProperty("products").TryGetProperty(id, out JsonElement e) ? e.Clone() : (JsonElement?)null;
        }
    }

    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }

    public class ProductDefinition
    {
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public ProductDefinition(string id, ProductType type) { this.id = id; storeSpecificId = id; this.type = type; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; } = "";
        public string localizedTitle { get; internal set; } = "";
        public string localizedDescription { get; internal set; } = "";
        public string isoCurrencyCode { get; internal set; } = "";
        public decimal localizedPrice { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt => StoreStandIn.purchases.Exists(p => p.productId == definition.id);
    }

    public class ProductCollection
    {
        public Product[] all { get; }
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }
    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }
    public interface IStoreExtension { }
    public interface IExtensionProvider { T GetExtension<T>() where T : IStoreExtension; }
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        string GetTransactionReceiptForProduct(Product product);
    }
    public interface IStoreConfiguration { }
    public interface IAppleConfiguration : IStoreConfiguration { string appReceipt { get; } }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type) { products.Add(new ProductDefinition(id, type)); return this; }
        /// <summary>
        /// Whatever T is asked for gets the Apple configuration here, so a T that it does not
        /// implement throws InvalidCastException; Unity returns the configuration of the requested
        /// store.
        /// </summary>
        public T Configure<T>() where T : IStoreConfiguration => (T)(IStoreConfiguration)new AppleConfiguration();
        sealed class AppleConfiguration : IAppleConfiguration { public string appReceipt => StoreStandIn.Receipt(null); }
    }

    public static class UnityPurchasing
    {
        // Answers at once, on the caller's thread.
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder);
            if (store.products.all.Any(p => p.availableToPurchase)) listener.OnInitialized(store, store);
            else listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
        }
    }

    sealed class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener listener;
        public ProductCollection products { get; }

        internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
        {
            this.listener = listener;
            products = new ProductCollection(builder.products.Select(d =>
            {
                var p = new Product { definition = d };
                JsonElement? e = StoreStandIn.CatalogueEntry(d.id);
                if (e is JsonElement c)
                {
                    p.availableToPurchase = true;
                    p.metadata.localizedTitle = c.GetProperty("title").GetString();
                    p.metadata.localizedDescription = c.GetProperty("description").GetString();
                    p.metadata.isoCurrencyCode = c.GetProperty("currency").GetString();
                    p.metadata.localizedPrice = c.GetProperty("price").GetDecimal();
                    p.metadata.localizedPriceString = c.GetProperty("priceString").GetString();
                }
                return p;
            }).ToArray());
        }

        public void InitiatePurchase(string productId) => InitiatePurchase(products.WithID(productId));
        public void InitiatePurchase(Product p)
        {
            if (p == null || !p.availableToPurchase) { listener.OnPurchaseFailed(p, PurchaseFailureReason.ProductUnavailable); return; }
            if (!StoreStandIn.Paid) { listener.OnPurchaseFailed(p, PurchaseFailureReason.PaymentDeclined); return; }
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            StoreStandIn.purchases.Add(new StoreStandIn.Purchase
            {
                productId = p.definition.id, transactionId = "standin-" + Guid.NewGuid().ToString("N"),
                purchaseDate = now, expirationDate = now + 30 * 86400
            });
            // The returned PurchaseProcessingResult is ignored, so Pending acts like Complete;
            // Unity keeps a Pending purchase open and delivers it again until
            // ConfirmPendingPurchase is called.
            listener.ProcessPurchase(new PurchaseEventArgs(p));
        }

        /// <summary>
        /// The store itself answers for every extension type, so any T other than IAppleExtensions
        /// throws InvalidCastException; Unity returns the extension that the running store offers.
        /// </summary>
        public T GetExtension<T>() where T : IStoreExtension => (T)(IStoreExtension)this;

        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product p in products.all.Where(p => p.hasReceipt)) listener.ProcessPurchase(new PurchaseEventArgs(p));
            callback(true);
        }

        public string GetTransactionReceiptForProduct(Product product) => product != null && product.hasReceipt ? StoreStandIn.Receipt(product.definition.id) : "";
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class AppleInAppPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
    }

    public class AppleReceipt
    {
        public AppleInAppPurchaseReceipt[] inAppPurchaseReceipts { get; internal set; }
    }

    // Reads the stand-in's receipt (the bytes under the Base64) back; dates are UTC.
    public class AppleReceiptParser
    {
        /// <summary>
        /// Parses JSON here, so a real App Store receipt would throw a JsonException; Unity's
        /// AppleReceiptParser reads Apple's signed PKCS#7 receipt container.
        /// </summary>
        public AppleReceipt Parse(byte[] receiptData)
        {
            using var doc = JsonDocument.Parse(receiptData);
            return new AppleReceipt
            {
                inAppPurchaseReceipts = doc.RootElement.GetProperty("purchases").EnumerateArray().Select(p => new AppleInAppPurchaseReceipt
                {
                    productID = p.GetProperty("productId").GetString(),
                    transactionID = p.GetProperty("transactionId").GetString(),
                    purchaseDate = DateTimeOffset.FromUnixTimeSeconds(p.GetProperty("purchaseDate").GetInt64()).UtcDateTime,
                    subscriptionExpirationDate = DateTimeOffset.FromUnixTimeSeconds(p.GetProperty("expirationDate").GetInt64()).UtcDateTime
                }).ToArray()
            };
        }
    }
}
