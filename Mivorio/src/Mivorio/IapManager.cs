/*
 * Runs in-app purchases through Unity IAP. Initialize registers each IAP shop product as a
 * consumable. BuyProduct asks the game server whether billing is allowed and then starts the store
 * purchase, and the IStoreListener callbacks receive the result. A purchase that arrives with a
 * receipt is queued and reported to the store as Pending. A coroutine started in Start sends the
 * queued receipts to the server one at a time and confirms each with the store only after the
 * server has applied it. A per-product purchase lock in G.MainContext is taken before buying
 * limited products and released when the attempt fails or validation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Domain;
using System.Text;
using Akka.Interfaced;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.MiniJSON;
using UnityEngine.UI;
using TrackableData;

namespace Mivorio
{
    public class IapManager : MonoBehaviour, IStoreListener
    {
        /// <summary>
        /// Both are set only by OnInitialized; until then IsInitialized is false and GetProduct
        /// returns null.
        /// </summary>
        private IStoreController _storeController;
        private IExtensionProvider _storeExtensionProvider;

        /// <summary>
        /// FIFO queue of receipts awaiting server validation, filled by ProcessPurchase and drained
        /// by ProcessValidateInAppPurchase.
        /// </summary>
        private readonly List<IapValidationRequest> _iapValidationRequests = new List<IapValidationRequest>();
        /// <summary>
        /// While this is non-null the loop starts no other request, so at most one validation runs
        /// at a time.
        /// </summary>
        private IapValidationRequest _curIapValidationRequest;  // 진행중인 구매검증 요청건수

        /// <summary>
        /// Pairs the store product holding the receipt with the shop table id it was matched to, so
        /// that id is still known when validation runs later.
        /// </summary>
        public class IapValidationRequest
        {
            public Product Product;
            public int ShopProductDataId;
        }

        private void Start()
        {
            // The validation loop never ends, so it lives as long as this component; it idles
            // until a user id is set and a request is queued.
            StartCoroutine(ProcessValidateInAppPurchase());
        }

        public bool IsInitialized
        {
            get { return _storeController != null && _storeExtensionProvider != null; }
        }

        public void Initialize()
        {
            // Calls made after OnInitialized has run are ignored.
            if (IsInitialized)
                return;

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            // IapProductId 필드 값이 있는 ShopProductData만 상품으로 등록하고
            // Iap 구매 요청 시 상품을 찾을 때는 ShopProductData.IapProductId 필드 값으로 찾는다.

            // Add a product to sell / restore by way of its identifier, associating the general identifier
            // with its store-specific identifiers.
            foreach (var shopProductData in Domain.ShopProductData.Table.Values.Where(ShopProductDataUtil.IsIap))
            {
                if (String.IsNullOrEmpty(shopProductData.IapProductId))
                    continue;

                // The product is registered under the general IapProductId and mapped to the
                // Google Play and App Store ids when present, so Product.definition.id later
                // equals IapProductId.
                var ids = new IDs();
                if (!String.IsNullOrEmpty(shopProductData.IapProductIdGg))
                    ids.Add(shopProductData.IapProductIdGg, GooglePlay.Name);
                if (!String.IsNullOrEmpty(shopProductData.IapProductIdGc))
                    ids.Add(shopProductData.IapProductIdGc, AppleAppStore.Name);

                // Each product is registered as Consumable, so it can be bought again once each
                // transaction is confirmed.
                builder.AddProduct(shopProductData.IapProductId, ProductType.Consumable, ids);
            }

            // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
            // and this class's instance. Expect a response either in OnInitialized or OnInitializeFailed.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Looks the product up by its platform store id instead of the general id, and ignores
        /// unknown names; unlike BuyProduct, it takes no purchase lock.
        /// </summary>
        public void BuyProductByStoreProductName(string productName)
        {
            var shopProductData = GetShopProductDataByStoreProductName(productName);
            if (null == shopProductData)
                return;
            StartCoroutine(BuyProductInternal(shopProductData));
        }

        public void BuyProduct(Domain.ShopProductData shopProductData)
        {
            // 구매 제한 있는 상품일 경우에만 중복 구매 방지를 위해 이중 구매 제한 처리
            if (shopProductData.PurchaseLimitCount > 0
                || shopProductData.PurchaseDailyLimitCount > 0
                || shopProductData.PurchaseWeeklyLimitCount > 0)
            {
                // Availability is checked against server time derived from the local UTC clock.
                var now = G.MainContext.C2S(DateTime.UtcNow);
                if (G.UserContext.IsPurchaseAvailable(shopProductData, now) != ResultCode.Success)
                    return;
                
                // A product whose lock is already held is still in flight, so a second tap is
                // dropped here.
                if(G.MainContext.IsPurchaseLocked(shopProductData))
                    return;

                // The lock is released by BuyProductInternal on failure, by OnPurchaseFailed, or
                // after validation completes.
                G.MainContext.LockPurchase(shopProductData);
            }

            StartCoroutine(BuyProductInternal(shopProductData));
        }

        /// <summary>
        /// Every early exit releases the purchase lock, while a purchase that has started keeps it
        /// until the store callbacks or validation release it.
        /// </summary>
        private IEnumerator BuyProductInternal(Domain.ShopProductData shopProductData)
        {
            // 결제 가능한 상태인지 0.1초 정도 텀으로 질의
            Task<Tuple<int, bool>> t = G.User.IsBillingAvailable(shopProductData.Id);
            // Waits on the server task; a faulted task or a false Item2 ends the attempt.
            yield return t.WaitHandle;
            if (t.Exception != null)
            {
                G.MainContext.UnlockPurchase(shopProductData);
                yield break;
            }
            bool isBillingAvailable = t.Result.Item2;
            if (!isBillingAvailable)    // 0.1초 이내에 두번 구매 시도하는 경우 발생! 서버 체크 필요
            {
                G.MainContext.UnlockPurchase(shopProductData);
                yield break;
            }

            // 구매 시도
            if (IsInitialized)
            {
                Product product = GetProduct(shopProductData);
                if (null != product && product.availableToPurchase)
                {
                    // Current UTC ticks are passed as the developer payload, a time-based value
                    // for each attempt.
                    var developerPayload = DateTime.UtcNow.Ticks.ToString();
                    _storeController.InitiatePurchase(product, developerPayload);
                    yield break;
                }
            }
            // Reached when the store is not initialized or the product is missing or not
            // purchasable.
            G.MainContext.UnlockPurchase(shopProductData);
        }

        public bool IsExist(Domain.ShopProductData shopPorductData)
        {
            // False both for unknown ids and for products the store lists as not available to
            // purchase.
            return null != GetProduct(shopPorductData);
        }

        public Product GetProduct(Domain.ShopProductData shopPorductData)
        {
            return GetProduct(shopPorductData.IapProductId);
        }

        public Product GetProduct(string iapProductId)
        {
            if (IsInitialized && !String.IsNullOrEmpty(iapProductId))
            {
                // products.WithID matches the general id registered in Initialize, not the
                // store-specific id.
                Product product = _storeController.products.WithID(iapProductId);
                if (null != product && product.availableToPurchase)
                    return product;
            }
            return null;
        }

        #region IStoreListener Methods

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Debug.LogFormat("IapManager OnInitialized");
            // Storing both references makes IsInitialized true and enables purchases.
            _storeController = controller;
            _storeExtensionProvider = extensions;
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            // Only logged; IsInitialized stays false, so a later Initialize call runs the setup
            // again.
            Debug.LogFormat("IapManager OnInitializeFailed " + error.ToString());
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            Product purchasedProduct = e.purchasedProduct;
            
            // Matches the purchase back to a shop entry by its general id.
            var shopProductData = GetShopProductDataByProduct(purchasedProduct);
            
            // Without a receipt there is nothing to validate, so the transaction is completed and
            // the lock released.
            if (!purchasedProduct.hasReceipt)
            {
                G.MainContext.UnlockPurchase(shopProductData);
                return PurchaseProcessingResult.Complete;
            }

            // Returning Pending keeps the transaction open in the store until
            // ConfirmPendingPurchase; Unity IAP delivers unconfirmed purchases to ProcessPurchase
            // again on a later initialization.
            _iapValidationRequests.Add(new IapValidationRequest { Product = purchasedProduct, ShopProductDataId = shopProductData.Id });
            return PurchaseProcessingResult.Pending;
        }

        void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason p)
        {
            var shopProductData = GetShopProductDataByProduct(product);
            G.MainContext.UnlockPurchase(shopProductData);

            // A cancel by the user is expected, so only other reasons are logged.
            if (p != PurchaseFailureReason.UserCancelled)
            {
                Debug.LogFormat("OnPurchaseFailed product={0} reason={1}", product.definition.id, p.ToString());
            }
        }

        /// <summary>
        /// Linear scan of the IAP shop entries that returns the first whose general IapProductId
        /// equals the product's definition id, or null.
        /// </summary>
        public Domain.ShopProductData GetShopProductDataByProduct(Product purchasedProduct)
        {
            // 스토어 ID로 ShopProduct 찾기
            foreach (var shopProductData in Domain.ShopProductData.Table.Values.Where(ShopProductDataUtil.IsIap))
            {
                if (shopProductData.IapProductId == purchasedProduct.definition.id)
                    return shopProductData;
            }
            return null;
        }

        /// <summary>
        /// Matches the Google Play id on Android and the App Store id on iOS; on any other platform
        /// it returns null.
        /// </summary>
        public Domain.ShopProductData GetShopProductDataByStoreProductName(string name)
        {
            // 스토어 ID로 ShopProduct 찾기
            foreach (var shopProductData in Domain.ShopProductData.Table.Values.Where(ShopProductDataUtil.IsIap))
            {
                if (G.IsAndroid && shopProductData.IapProductIdGg == name)
                    return shopProductData;

                if (G.IsIOS && shopProductData.IapProductIdGc == name)
                    return shopProductData;
            }

            return null;
        }

        #endregion

        #region Purchase Validation

        IEnumerator ProcessValidateInAppPurchase()
        {
            // Waits one frame while no user id is set, or while the queue is empty or a request is
            // running, then takes the oldest request and waits for its validation coroutine.
            while (true)
            {
                // 게임 접속이 되어 있지 않은 경우 대기
                if (G.Uid == 0)
                {
                    yield return null;
                    continue;
                }

                // 비어 있거나 처리중인 요청 건수가 있는 동안 대기
                if (_iapValidationRequests.Count == 0 || null != _curIapValidationRequest)
                {
                    yield return null;
                    continue;
                }

                _curIapValidationRequest = _iapValidationRequests[0];
                _iapValidationRequests.RemoveAt(0);
                yield return StartCoroutine(RequestInAppPurchaseValidation(_curIapValidationRequest));
                // Cleared after the coroutine ends, including its early exit on a server error, so
                // the next request can start.
                _curIapValidationRequest = null;
            }

            // ReSharper disable once IteratorNeverReturns
        }

        /// <summary>
        /// Reads the store and payload from the Unity IAP receipt, sends them with price data to
        /// the server, waits for the user context to reflect the result, then confirms the purchase
        /// with the store.
        /// </summary>
        IEnumerator RequestInAppPurchaseValidation(IapValidationRequest request)
        {
            Product product = request.Product;
            int shopProductDataId = request.ShopProductDataId;

            // 구매 영수증에서 스토어 종류 및 정보 확인
            var jsonDic = MiniJsonExtensions.HashtableFromJson(product.receipt);
            var iapStore = IapStore.None;
            var receiptPayload = string.Empty;
            var store = jsonDic.GetString("Store", string.Empty);
            var fakeProductId = string.Empty;

            if (store == GooglePlay.Name)
            {
                iapStore = IapStore.GooglePlay;
                // For Google Play the payload is itself JSON, and its json field is the purchase
                // data sent to the server.
                var payload = jsonDic.GetString("Payload", string.Empty);
                var payloadDic = MiniJsonExtensions.HashtableFromJson(payload);
                receiptPayload = payloadDic.GetString("json", string.Empty);
            }
            else if (store == AppleAppStore.Name)
            {
                iapStore = IapStore.AppleAppStore;
                // For the App Store the payload string is sent as is.
                receiptPayload = jsonDic.GetString("Payload", string.Empty);
            }
            else if (store == "fake")
            {
                // Receipts from the fake store are sent only in the editor, tagged with the
                // general product id.
                if (G.IsEditor)
                {
                    var shopProductData = Domain.ShopProductData.Table.TryGet(shopProductDataId);
                    iapStore = IapStore.Fake;
                    fakeProductId = shopProductData.IapProductId;
                    Debug.LogFormat("Fake purchase : shopProductDataId={0} tid={1} r={2}", shopProductDataId, product.transactionID, product.receipt);
                }
                else
                {
                    // Outside the editor, and for an unknown store, the lock is released here
                    // while iapStore stays None and the payload stays empty for the request below.
                    G.MainContext.UnlockPurchase(shopProductDataId);
                }
            }
            else
            {
                G.MainContext.UnlockPurchase(shopProductDataId);
            }

            var currency = product.metadata.isoCurrencyCode;
            var price = product.metadata.localizedPrice;
            // Currency code and localized price come from the store metadata and are used again
            // for tracking below.
            var t = G.User.BuyIapPurchase(iapStore, receiptPayload, currency, price, fakeProductId);
            yield return t.WaitHandle;
            // On a server error the purchase is left unconfirmed, so the store keeps it pending
            // and no lock is released here.
            if (t.Exception != null)
                yield break;

            // 서버 데이터 갱신될 때까지 대기
            yield return G.WaitForUserContextChanged(t.Result);

            // Confirming only after the server result is applied means that a crash before this
            // point leaves the purchase pending for another attempt.
            _storeController.ConfirmPendingPurchase(product);
            G.GameEventSystem.TriggerEvent(new GeShopProductPurchaseCompleted { ShopProductDataId = shopProductDataId });

            // 상품 구매 블락 해제.
            G.MainContext.UnlockPurchase(shopProductDataId);

            // PelvarelEventService 이벤트 보내기
            if (iapStore != IapStore.None && iapStore != IapStore.Fake)
            {
                // Tracked only for real store purchases; None and Fake are left out.
                G.PelvarelEsManager.TrackIapPurchase(
                    product.definition.storeSpecificId,
                    currency,
                    price,
                    product.transactionID
                );
            }
        }

        #endregion
    }
}
