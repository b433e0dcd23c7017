// Stand-in for Unity's store library (UnityEngine.Purchasing and UnityEngine.Purchasing.Extension), which
// can't be had here: the members that IapManager calls, doing a store's work on what it is given. It is a
// billing stand-in and answers unpaid: every buy is declined unless a test's own call sets
// StoreAccount.approvesPurchases.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IStoreExtension
    {
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(Product product, string payload);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    // The product's id in each store, by store name.
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                ids[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class StandardPurchasingModule : IPurchasingModule, IGooglePlayConfiguration
    {
        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }

        // The stand-in's receipts carry no signature, so it has no use for the key.
        public void SetPublicKey(string key)
        {
        }
    }

    public class ConfigurationBuilder
    {
        readonly IPurchasingModule module;
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        ConfigurationBuilder(IPurchasingModule module)
        {
            this.module = module;
        }

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder(module);
        }

        // The stand-in plays the Google Play store; a product without an id is not listed.
        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (!string.IsNullOrEmpty(id))
            {
                string storeSpecificId = id;
                foreach (KeyValuePair<string, string> storeId in storeIDs)
                {
                    if (storeId.Key == Store.Name)
                    {
                        storeSpecificId = storeId.Value;
                    }
                }
                products.Add(new ProductDefinition(id, storeSpecificId, type));
            }
            return this;
        }

        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)module;
        }
    }

    public class ProductDefinition
    {
        public readonly string id;
        public readonly string storeSpecificId;
        public readonly ProductType type;

        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }
    }

    public class Product
    {
        public readonly ProductDefinition definition;

        public Product(ProductDefinition definition, string receipt)
        {
            this.definition = definition;
            this.receipt = receipt;
        }

        public string receipt { get; internal set; }

        public bool hasReceipt
        {
            get { return receipt != null; }
        }

        // Every product that the store lists can be bought.
        public bool availableToPurchase
        {
            get { return true; }
        }
    }

    public class ProductCollection
    {
        internal readonly Dictionary<string, Product> all = new Dictionary<string, Product>();

        public Product WithID(string id)
        {
            Product product;
            return id != null && all.TryGetValue(id, out product) ? product : null;
        }
    }

    public class PurchaseEventArgs
    {
        public readonly Product purchasedProduct;

        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    // The player's store account: the receipts of what was bought for good, kept across initializations in the
    // run. Unpaid unless a test approves.
    public static class StoreAccount
    {
        public static bool approvesPurchases;
        internal static readonly Dictionary<string, string> receipts = new Dictionary<string, string>();

        public static void Clear()
        {
            approvesPurchases = false;
            receipts.Clear();
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store(listener, builder.products);
            if (store.products.all.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
            }
            else
            {
                // In this stub OnInitialized or OnInitializeFailed runs before Initialize returns;
                // Unity IAP calls back later, once the store has answered.
                listener.OnInitialized(store, store);
            }
        }
    }

    class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        internal const string Name = "GooglePlay";
        readonly IStoreListener listener;

        public ProductCollection products { get; private set; }

        public Store(IStoreListener listener, List<ProductDefinition> definitions)
        {
            this.listener = listener;
            products = new ProductCollection();
            foreach (ProductDefinition definition in definitions)
            {
                string receipt;
                StoreAccount.receipts.TryGetValue(definition.id, out receipt);
                products.all[definition.id] = new Product(definition, receipt);
            }
        }

        public void InitiatePurchase(Product product)
        {
            InitiatePurchase(product, null);
        }

        public void InitiatePurchase(Product product, string payload)
        {
            if (!StoreAccount.approvesPurchases)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            // This receipt's Payload is the payload passed to InitiatePurchase, or null without
            // one; in Unity IAP's receipts Payload holds the store's own receipt data, and there
            // is no ProductId key.
            product.receipt = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                { "Store", Name },
                { "ProductId", product.definition.storeSpecificId },
                { "TransactionID", Guid.NewGuid().ToString() },
                { "Payload", payload }
            });
            if (product.definition.type == ProductType.NonConsumable)
            {
                StoreAccount.receipts[product.definition.id] = product.receipt;
            }
            // In this stub ProcessPurchase runs before InitiatePurchase returns and its result is
            // ignored; in Unity IAP it comes later, and a Pending result keeps the purchase to be
            // delivered again.
            listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(object)this;
        }

        // Delivers each non-consumable that has a receipt again, then calls back.
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in products.all.Values)
            {
                if (product.definition.type == ProductType.NonConsumable && product.hasReceipt)
                {
                    listener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
            callback(true);
        }
    }
}
