using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

using Quavarel.Debugging;
using Quavarel.Managers;
using Quavarel.Store.Validators;

#if UNITY_PURCHASING
namespace Quavarel.Store
{
	public class KoIAPManager : KoBaseIAPStore, IStoreListener, IIAPStore
	{
		public const string STORE_INITIALIZED = "iapStoreInitialized";
		//========================
		// Debug Related Variables
		//========================
		private static KoDebugButton.KoDebugButtonAction ass = null;

		//========================
		// Member Variables
		//========================
		public bool allowIAPTranslationsIOS = true;
		public bool allowIAPTranslationsAndroid = true;

		protected bool allowIAPTranslations
		{
			get
			{
				return allowIAPTranslationsAndroid;
			}
		}

		protected IStoreController StoreController { get; private set; }
		protected IExtensionProvider ExtensionProvider { get; private set; }
		

		//========================
		// Unity Interface
		//========================
		public Product[] UnityProducts
		{
			get
			{
				Product[] products = null;

				if(IsInitialized && StoreController != null)
				{
					products = StoreController.products.all;
				}

				return products;
			}
		}

		//========================
		// Static Interface
		//========================
		public static new KoIAPManager Get
		{ 
			get
			{
				return KoSingletonManager<KoBaseIAPStore>.Get as KoIAPManager; 
			} 
		}

		public static new KoIAPManager GetAsIs
		{ 
			get
			{
				return KoSingletonManager<KoBaseIAPStore>.GetAsIs as KoIAPManager; 
			} 
		}

		//========================
		// Private Methods
		//========================
		void IStoreListener.OnInitialized(IStoreController storeController, IExtensionProvider extensions)
		{
			KoLogger.Log(LOG_CATEGORY, "[KoIAPManager] Init successful");

			StoreController = storeController;
			ExtensionProvider = extensions;

			IsInitialized = true;
			
			KoEvents.DispatchEvent(STORE_INITIALIZED);
		}

		void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
		{
			KoLogger.LogError(LOG_CATEGORY, string.Format("[KoIAPManager] Failed to initialize connection with store.\nReason: {0}", error));
		}

		void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason error)
		{
			KoLogger.LogError(LOG_CATEGORY, string.Format("[KoIAPManager] Failed to purchase product \"{1}\".\nReason: {0}", error, product.definition.id));

			OnProductPurchaseCompleted(product.definition.id, new KoPurchaseResult()
				{
					resultCode = 2000,
					receipt = product.receipt,
					transactionID = product.transactionID
				});
		}

		PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs args)
		{
			KoLogger.Log(LOG_CATEGORY, string.Format("[KoIAPManager] Product purchased: \"{0}\"", args.purchasedProduct.definition.id));

			StartCoroutine(ValidateTransaction(CreatePurchaseEvent(args.purchasedProduct)));

			return PurchaseProcessingResult.Pending;
		}

		protected override void Start()
		{
			base.Start();

			KoDebugger.AddGeneralButton("Test IAPs", () =>
			{
				UnityEngine.SceneManagement.SceneManager.LoadScene("IAPTest");
			});
		}

		//========================
		// Methods
		//========================
		public override void RestorePurchases(IAPPurchasesRestoredCallback callback = null)
		{
#if !UNITY_EDITOR
			bool successful = false;

			if(IsInitialized)
			{
				// "Restore" for Android is automatic!!! See https://docs.unity3d.com/Manual/UnityIAPRestoringTransactions.html
				// If the platform is Apple... handle it.
				if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
				{
					KoLogger.Log(LOG_CATEGORY, string.Format("[KoIAPManager] Restoring iOS products"));

					IAppleExtensions ext = ExtensionProvider.GetExtension<IAppleExtensions>();

					if(ext != null)
					{
						ext.RestoreTransactions((bool success) =>
						{
							if(callback != null)
							{
								callback(success);
							}

							if(onPurchasesRestored != null)
							{
								onPurchasesRestored(success);
							}
						});

						return;
					}
				}
			}

			if(callback != null)
			{
				callback(successful);
			}

			if(onPurchasesRestored != null)
			{
				onPurchasesRestored(successful);
			}
#endif
		}

		public override void StartPurchase(string productMasterID)
		{
			base.StartPurchase(productMasterID);

            productMasterID = GetModifiedMasterProductID(productMasterID);
			StoreController.InitiatePurchase(productMasterID);
		}

        public override string GetProductCost(string productMasterID)
        {
            productMasterID = GetModifiedMasterProductID(productMasterID);
            Product product = GetProductByMasterID(productMasterID);
            return (product != null) ? product.metadata.localizedPriceString : default(string);
        }

        public override string StoreIDToMasterID(string productStoreID)
		{
			Product product = GetProductByStoreID(productStoreID, true);
			return (product != null) ? product.definition.id : default(string);
		}
        
        public override string AnyStoreIDToMasterID(string productStoreID)
        {
            string result = null;

            foreach(KoIAPDefinition iap in GetAllIAPDefinitions())
            {
                for(int i = 0; i < iap.storeSpecificIDs.Count; ++i)
                {
                    if(iap.storeSpecificIDs[i].iapID == productStoreID)
                    {
                        result = iap.masterID;
                    }
                }
            }

            return result;
        }

		public override string MasterIDToStoreID(string productMasterID)
		{
			Product product = GetProductByMasterID(productMasterID);
			return (product != null) ? product.definition.storeSpecificId : default(string);
		}

		public virtual Product GetProductByMasterID(string productMasterID, bool allowSubstitutions = true)
		{
			Product result = null;

			if(IsInitialized && StoreController != null && StoreController.products != null)
			{
				if(!string.IsNullOrEmpty(productMasterID))
				{
                    if (allowSubstitutions)
                    {
                        productMasterID = GetModifiedMasterProductID(productMasterID);
                    }

					result = StoreController.products.WithID(productMasterID);
				}
			}

			return result;
		}

		public virtual Product GetProductByStoreID(string productStoreID, bool allowSubstitutions = true)
		{
			Product result = null;

			if(IsInitialized && StoreController != null && StoreController.products != null)
			{
				if(!string.IsNullOrEmpty(productStoreID))
				{
                    if (allowSubstitutions)
                    {
                        productStoreID = GetModifiedStoreProductID(productStoreID);
                    }

					result = StoreController.products.WithStoreSpecificID(productStoreID);
				}
			}

			return result;
		}

        public virtual string GetModifiedMasterProductID(string productMasterID)
        {
            if(allowIAPTranslations)
            {
                Product originalProduct = GetProductByMasterID(productMasterID, false);

                if(originalProduct != null)
                {
                    Product targetProduct = null;
                    KoIAPDiscountGroup discountGroup = GetDiscountGroup(originalProduct);
                    KoIAPDefinition iapDefinition = GetIAPDefinition(originalProduct.definition.id);

                    if(discountGroup != null && !string.IsNullOrEmpty(discountGroup.id) && iapDefinition != null)
                    {
                        targetProduct = GetProductByMasterID(iapDefinition.GetModifiedMasterID(discountGroup.id), false);
                    }

                    if (targetProduct != null && targetProduct.availableToPurchase)
                    {
                        productMasterID = targetProduct.definition.id;
                        KoLogger.Debug(LOG_CATEGORY, string.Format("[KoIAPManager] GetModifiedMasterProductID: Translated '{0}' to '{1}'", originalProduct.definition.id, targetProduct.definition.id));
                    }
                }
            }

            return productMasterID;
        }

        public virtual string GetModifiedStoreProductID(string productStoreID)
        {
            if(allowIAPTranslations)
            {
                Product originalProduct = GetProductByStoreID(productStoreID, false);

                if(originalProduct != null)
                {
                    Product targetProduct = null;
                    KoIAPDiscountGroup discountGroup = GetDiscountGroup(originalProduct);
                    KoIAPDefinition iapDefinition = GetIAPDefinition(originalProduct.definition.id);

                    if(discountGroup != null && !string.IsNullOrEmpty(discountGroup.id) && iapDefinition != null)
                    {
                        KoIAPDefinition.IAPStoreID iapIDs = iapDefinition.GetStoreID(discountGroup.id);
                        
                        if(!iapIDs.Equals(default(KoIAPDefinition.IAPStoreID)))
                        {
                            targetProduct = GetProductByStoreID(iapIDs.iapID, false);
                        }
                    }

                    if (targetProduct != null && targetProduct.availableToPurchase)
                    {
                        productStoreID = targetProduct.definition.storeSpecificId;
                        KoLogger.Debug(LOG_CATEGORY, string.Format("[KoIAPManager] GetModifiedStoreProductID: Translated '{0}' to '{1}'", originalProduct.definition.id, targetProduct.definition.id));
                    }
                }
            }

            return productStoreID;
        }

        public override string GetUnmodifiedMasterID(string translatedMasterID)
        {
            if(allowIAPTranslations)
            {
                Product maybeTranslatedProduct = GetProductByMasterID(translatedMasterID, false);

                if(maybeTranslatedProduct != null)
                {
                    foreach(KoIAPDefinition def in GetAllIAPDefinitions())
                    {
                        if(def.ContainsModifiedMasterID(translatedMasterID))
                        {
                            Product unTransltedProduct = GetProductByMasterID(def.masterID, false);

                            if(unTransltedProduct != null && unTransltedProduct.availableToPurchase)
                            {
                                translatedMasterID = unTransltedProduct.definition.id;
                                KoLogger.Debug(LOG_CATEGORY, string.Format("[KoIAPManager] GetUnmodifiedMasterID: Translated '{0}' to '{1}'", maybeTranslatedProduct.definition.id, unTransltedProduct.definition.id));
                                break;
                            }
                        }
                    }
                }
            }

            return translatedMasterID;
        }

        public virtual string GetUnmodifiedStoreID(string productStoreID)
        {
            if(allowIAPTranslations)
            {
                Product maybeTranslatedProduct = GetProductByStoreID(productStoreID, false);

                if(maybeTranslatedProduct != null)
                {
                    string unmodifiedMasterID = GetUnmodifiedMasterID(maybeTranslatedProduct.definition.id);

                    if(unmodifiedMasterID != maybeTranslatedProduct.definition.id)
                    {
                        Product unTransltedProduct = GetProductByMasterID(unmodifiedMasterID, false);

                        if(unTransltedProduct != null)
                        {
                            productStoreID = unTransltedProduct.definition.storeSpecificId;
                            KoLogger.Debug(LOG_CATEGORY, string.Format("[KoIAPManager] GetModifiedStoreProductID: Translated '{0}' to '{1}'", maybeTranslatedProduct.definition.id, unTransltedProduct.definition.id));
                        }
                    }
                }
            }

            return productStoreID;
        }

        public override int AcknowledgePurchases()
		{
			int result = 0;

			while(unacknowledgedProducts.Count > 0)
			{
                KoPurchaseEvent purchaseEvent = unacknowledgedProducts.Dequeue();
				
                Product maybeTranslatedProduct = null;

                if(maybeTranslatedProduct == null && !string.IsNullOrEmpty(purchaseEvent.productMasterID))
                {
                    maybeTranslatedProduct = GetProductByMasterID(purchaseEvent.productMasterID, false);
                }
                else if(maybeTranslatedProduct == null && !string.IsNullOrEmpty(purchaseEvent.productStoreID))
                {
                    maybeTranslatedProduct = GetProductByStoreID(purchaseEvent.productStoreID, false);
                }

                if(maybeTranslatedProduct != null)
                {
                    StoreController.ConfirmPendingPurchase(maybeTranslatedProduct);
                    ++result;
                }
                else
                {
                    KoLogger.LogError(LOG_CATEGORY, string.Format("[KoIAPManager] AcknowledgePurchases: Unable to find unity product \"{0}\"/\"{1}\"", purchaseEvent.productMasterID, purchaseEvent.productStoreID));
                }
			}

			return result;
		}

		protected virtual new ConfigurationBuilder ConstructConfigurationBuilder()
		{
			return null;
		}

		protected virtual KoIAPDiscountGroup GetDiscountGroup(Product unityProduct)
		{
			return null;
		}

		protected virtual KoPurchaseEvent CreatePurchaseEvent(Product unityProduct)
		{
			KoPurchaseEvent result = new KoPurchaseEvent()
			{
				productMasterID = unityProduct.definition.id,
                unmodifiedProductMasterID = unityProduct.definition.id,
				productStoreID = unityProduct.definition.storeSpecificId,
				unityReceiptSource = unityProduct.receipt,
                transactionID = unityProduct.transactionID,
				metaLocalizedPrice = unityProduct.metadata.localizedPrice,
				metaLocalizedPriceString = unityProduct.metadata.localizedPriceString,
				metaLocalizedTitle = unityProduct.metadata.localizedTitle,
				metaLocalizedDescription = unityProduct.metadata.localizedDescription,
				metaISOCurrencyCode = unityProduct.metadata.isoCurrencyCode,
			};

            result.unmodifiedProductMasterID = GetUnmodifiedMasterID(result.productMasterID) ?? result.unmodifiedProductMasterID;
		
			if(!string.IsNullOrEmpty(unityProduct.receipt))
			{
				try
				{
					// I know all "if" statements are gross, but man... Unity and their weird nested/non-serializable constructs..
					UnityReceipt unityReceipt = JsonUtility.FromJson<UnityReceipt>(unityProduct.receipt);
					result.receiptPayload = unityReceipt.Payload;
					
					UnityGooglePlayPayload unityPlayPayload = JsonUtility.FromJson<UnityGooglePlayPayload>(unityReceipt.Payload);
					result.receiptJson = unityPlayPayload.json;
					result.receiptSignature = unityPlayPayload.signature;
				}
				catch(Exception e)
				{
					KoLogger.LogException(e);
				}
			}

            IPurchaseReceipt unityReceiptObj = KoUnityReceiptValidator.GetUnityPurchaseReceipt(result.productStoreID, result.unityReceiptSource);

			if(unityReceiptObj != null)
			{
				result.purchaseDate = unityReceiptObj.purchaseDate;
				result.kind = KoPurchaseEvent.Kind.Restore;

				if(purchaseMasterIDsInProgress.Contains(result.productMasterID))
				{
					if(Math.Abs((DateTime.Now - result.purchaseDate.Value).TotalDays) < 48.0)
					{
						result.kind = KoPurchaseEvent.Kind.Purchase;
					}
				}
			}

			return result;
		}

        protected static ConfigurationBuilder ConfigurationFromIAPDefinitions(params KoIAPDefinition[] iaps)
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			
			for(int i = 0; i < iaps.Length; ++i)
			{
				KoIAPDefinition iap = iaps[i];
				IList<KoIAPDefinition.UnityStoreIDs> unityIDs = iap.GetUnityIDs();
				
				foreach(KoIAPDefinition.UnityStoreIDs ids in unityIDs)
				{
					builder.AddProduct(ids.masterID, iap.unityProductType, ids.ids);
				}
			}

			return builder;
		}
	}
}
#endif // UNITY_PURCHASING
