// Stand-in for Unity IAP (a store and billing service, not rebuilt). The store answers unpaid: a
// purchase fails with a payment reason. Only a test's own call (DeliverPurchasesForTest) makes it
// hand a purchase to ProcessPurchase. The receipt validator holds no keys and refuses every receipt.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum InitializationFailureReason { }
    public enum PurchaseFailureReason { PaymentDeclined }

    public interface IPurchasingModule { }
    public interface IStoreExtension { }
    public interface IAppleExtensions : IStoreExtension { void RestoreTransactions(Action<bool> callback); }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public bool availableToPurchase { get; internal set; } = true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> products = new List<Product>();
        public static ConfigurationBuilder Instance(IPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            // The product type is dropped in this stub, while Unity IAP keeps it in the product
            // definition.
            products.Add(new Product { definition = new ProductDefinition { id = id } });
            return this;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        static bool _deliver;
        /// <summary>Products whose pending purchase the game confirmed.</summary>
        public static readonly List<string> Confirmed = new List<string>();
        public static int Restores { get; internal set; }
        static UnityPurchasing() { Host.Resetting += () => { _deliver = false; Confirmed.Clear(); Restores = 0; }; }

        /// <summary>A test's own switch: later purchases are delivered to ProcessPurchase.</summary>
        public static void DeliverPurchasesForTest() { _deliver = true; }
        internal static bool Deliver => _deliver;

        /// <summary>
        /// Initialization always succeeds on the next frame in this stub, while Unity IAP can call
        /// OnInitializeFailed instead.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, builder.products);
            Host.Post(() => listener.OnInitialized(store, store));
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;
            public ProductCollection products { get; } = new ProductCollection();
            int _transactions;

            public Store(IStoreListener listener, List<Product> list) { _listener = listener; products.all.AddRange(list); }

            public void InitiatePurchase(Product product)
            {
                if (!Deliver)
                {
                    Host.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                product.transactionID = "transaction-" + (++_transactions);
                product.receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
                Host.Post(() => _listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product }));
            }

            public void ConfirmPendingPurchase(Product product) { Confirmed.Add(product.definition.id); }
            public T GetExtension<T>() where T : IStoreExtension => (T)(object)this;
            /// <summary>
            /// Reports success without restoring anything in this stub, while Unity IAP passes each
            /// restored purchase to ProcessPurchase.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback) { Restores++; Host.Post(() => callback(true)); }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message) { }
    }

    /// <summary>Holds no keys, so no receipt can be proven: every receipt is refused.</summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId) { }
        public IPurchaseReceipt[] Validate(string unityIAPReceipt) => throw new IAPSecurityException("no key to validate the receipt");
    }

    /// <summary>The generated key classes; no key is held.</summary>
    public static class GooglePlayTangle { public static byte[] Data() => new byte[0]; }
    public static class AppleTangle { public static byte[] Data() => new byte[0]; }
}
