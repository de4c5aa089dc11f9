/*
 * Runs the store purchasing flow for one premium unlock and three egg ticket packs. The
 * constructor registers the products and starts initialization. Once the store reports back,
 * PurchasePremium and PurchaseCuppon start purchases, and the store answers through
 * ProcessPurchase or OnPurchaseFailed. ProcessPurchase validates the receipt and passes it to
 * SyncServer, which reports it to a server through PurchaseApiHandler. On server success,
 * ConfirmPendingPurchase confirms the store transaction and asks the server for the final result.
 * Results reach callers through the OnPurchased and OnTicketPurchased events.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using Snow.Utils;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Debug = UnityEngine.Debug;

namespace Snow.Utils
{
    public class IAPManager : IStoreListener
    {
        /// <summary>
        /// Carries the premium result. firstPurchase receives tryPurchase when the server confirms
        /// the item, and stays at its default of false on every failure path.
        /// </summary>
        public delegate void OnProversionPurchased(bool result, string id, bool firstPurchase = false);
        public event OnProversionPurchased OnPurchased;

        /// <summary>
        /// Reports egg ticket outcomes. The count comes from the server confirmation and is 0 on
        /// any failure.
        /// </summary>
        public delegate void OnEggTicketPurchased(bool success, ObscuredInt ticketCount);
        public event OnEggTicketPurchased OnTicketPurchased;

        /// <summary>
        /// Raised just before the premium store purchase is initiated.
        /// </summary>
        public delegate void OnProPurchaseStart();
        public event OnProPurchaseStart onProPurchaseStart;

        /// <summary>
        /// Raised just before an egg store purchase is initiated, and only when the product was
        /// found and is available.
        /// </summary>
        public delegate void OnCupponPurchaseStart();
        public event OnCupponPurchaseStart onCupponPurchaseStart;
         
        public static readonly string PRO_VERSION = "io.fensaro.jumping.pro_version";
        private static readonly string SMALL = "io.fensaro.jumping.small_egg";
        private static readonly string MIDDLE = "io.fensaro.jumping.middle_egg";
        private static readonly string LARGE = "io.fensaro.jumping.large_egg";

        private IStoreController controller;
        private IExtensionProvider extensions;

        private bool initialized;
        /// <summary>
        /// Set when a purchase is started here and cleared only in OnPurchaseFailed.
        /// ConfirmPendingPurchase forwards it as firstPurchase.
        /// </summary>
        private bool tryPurchase;

        /// <summary>
        /// Registers the premium item as non-consumable and the three egg items as consumables,
        /// then starts asynchronous initialization. The store later calls OnInitialized or
        /// OnInitializeFailed on this object, and until OnInitialized runs, every purchase method
        /// returns early.
        /// </summary>
        public IAPManager()
        {
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            builder.AddProduct(PRO_VERSION, ProductType.NonConsumable);
            builder.AddProduct(SMALL, ProductType.Consumable);
            builder.AddProduct(MIDDLE, ProductType.Consumable);
            builder.AddProduct(LARGE, ProductType.Consumable);

            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
        {
            this.controller = controller;
            this.extensions = extensions;
            this.initialized = true;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            this.initialized = false;
        }

        /// <summary>
        /// Any product other than the premium one is reported as a ticket failure with count 0.
        /// </summary>
        public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            this.tryPurchase = false;
            string id = i.definition.id;

            if (id == PRO_VERSION)
            {
                if (OnPurchased != null)
                {
                    OnPurchased(false, string.Empty);
                }
            }
            else
            {
                if (OnTicketPurchased != null)
                {
                    OnTicketPurchased(false, 0);
                }
            }
        }

        /// <summary>
        /// A receipt that fails validation is logged and returned as Complete, so the store
        /// finishes it and no event is raised here. A premium purchase also returns Complete right
        /// away while its server call is still running. Egg purchases return Pending and are
        /// confirmed only when the SyncServer callback succeeds.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            bool validPurchase = true;

            // Built from the GooglePlayTangle and AppleTangle data plus this app's identifier.
            // Validate throws IAPSecurityException for a receipt it rejects.
            var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
            
            IPurchaseReceipt[] result = null;
            try
            {
                result = validator.Validate(args.purchasedProduct.receipt);
            }
            catch (IAPSecurityException)
            {
                Debug.LogError ("Receipt is not valid.");
                validPurchase = false;
            }

            if(validPurchase)
            {
                string purchaseID = args.purchasedProduct.definition.id;

                if(string.Equals(purchaseID, PRO_VERSION, StringComparison.Ordinal))
                {
                    SyncServer(args.purchasedProduct, result[0]);
                }
                else
                {
                    SyncServer(args.purchasedProduct, result[0]);
                    return PurchaseProcessingResult.Pending;
                }
            }

            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Sends the first validated receipt to the server. On success, the store transaction is
        /// confirmed. On failure, the matching failure event fires and the transaction is left
        /// unconfirmed here.
        /// </summary>
        private void SyncServer(Product product, IPurchaseReceipt result)
        {
            var receiptParam = PurchaseApiHandler.MakePurchaseParm(result);
            PurchaseApiHandler.PurchaseItem(receiptParam, success =>
            {
                if (success)
                {
                    ConfirmPendingPurchase(product, receiptParam);
                }
                else
                {
                    // Chooses the failure event from the product id in the built parameter, not
                    // from the Product object.
                    if (string.Equals(receiptParam.productId, PRO_VERSION))
                    {
                        if (OnPurchased != null)
                        {
                            OnPurchased(false, string.Empty);
                        }
                    }
                    else
                    {
                        if (OnTicketPurchased != null)
                        {
                            OnTicketPurchased(false, 0);
                        }
                    }
                }                       
            });
        }

        /// <summary>
        /// Confirms the transaction with the store first, then asks the server to confirm the item.
        /// Premium results carry the id the server returns plus tryPurchase. Egg results carry the
        /// ticket count the server returns.
        /// </summary>
        private void ConfirmPendingPurchase(Product product, PurchaseItemParam param)
        {
            controller.ConfirmPendingPurchase(product);

            if (string.Equals(param.productId, PRO_VERSION))
            {
                PurchaseApiHandler.ConfirmItem(param, new PurchaseApiHandler.OnConfirmPreminumPurchase((bool success, ObscuredString id) =>
                {
                    if (OnPurchased != null)
                    {
                        OnPurchased(success, id, tryPurchase);
                    }
                }));
            }
            else
            {
                PurchaseApiHandler.ConfirmItem(param, new PurchaseApiHandler.OnConfirmPurchase((bool success, ObscuredInt count) =>
                {
                    if (OnTicketPurchased != null)
                    {
                        OnTicketPurchased(success, count);
                    }
                }));
            }
        }

        /// <summary>
        /// Does nothing before initialization, or when the premium product is missing or
        /// unavailable. No failure event is raised in those cases.
        /// </summary>
        public void PurchasePremium()
        {
            if (!this.initialized)
            {
                return;
            }

            Product premium = controller.products.WithID(PRO_VERSION);

            if (premium != null && premium.availableToPurchase)
            {
                // Marks the purchase as started here, so a later successful confirmation reports
                // firstPurchase as true.
                tryPurchase = true;

                if (onProPurchaseStart != null)
                {
                    onProPurchaseStart();
                }

                controller.InitiatePurchase(premium);
            }
        }

        /// <summary>
        /// Maps the ticket size to its store product. An enum value outside the three cases leaves
        /// product null and ends in a ticket failure event.
        /// </summary>
        public void PurchaseCuppon(EggTicket ticket)
        {
            if (!this.initialized)
            {
                return;
            }

            Product product = null;

            switch (ticket)
            {
                case EggTicket.SMALL:
                    product = controller.products.WithID(SMALL);
                    break;
                case EggTicket.MIDDLE:
                    product = controller.products.WithID(MIDDLE);
                    break;
                case EggTicket.LARGE:
                    product = controller.products.WithID(LARGE);
                    break;
            }

            // Unlike PurchasePremium, a missing or unavailable egg product reports failure at once
            // instead of returning silently.
            if (product == null || product.availableToPurchase == false)
            {
                if (OnTicketPurchased != null)
                {
                    OnTicketPurchased(false, 0);
                }

                return;
            }

            if (onCupponPurchaseStart != null)
            {
                onCupponPurchaseStart();
            }

            tryPurchase = true;
            controller.InitiatePurchase(product);
        }

        /// <summary>
        /// Only the iPhone player asks the Apple extension to restore, and the callback's result is
        /// ignored. Restored transactions arrive later through ProcessPurchase.
        /// </summary>
        public void RestorePurchases()
        {
            if (!initialized)
            {
                return;
            }

            // RestorePurchases is not support in android
            if(Application.platform == RuntimePlatform.IPhonePlayer)
            {
                var apple = extensions.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) => {});
            }

        }

        /// <summary>
        /// True only after OnInitialized. OnInitializeFailed sets it back to false.
        /// </summary>
        public bool IsInitialized()
        {
            return initialized;
        }
    }
}
