using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;
using WaterToss.Protocol;
using WaterToss;

/// <summary>
/// Google Play billing implementation. A purchase flows from PurchaseSucceededEvent through
/// Purchased to ConsumePurchaseSucceededEvent, which reports the final result.
/// </summary>
public class IAP_Google : IAPBase
{
    /// <summary>
    /// 상품 ID 목록
    /// </summary>
    string[] productIds;

    /// 구글 에러 코드
    public enum GoogleErrorCode
    {
        OK = 0,
        USER_CANCELLED = 1,
        /// <summary>
        /// A second cancel code, handled the same way as USER_CANCELLED.
        /// </summary>
        USER_CANCELLED_2 = -1005,
        BILLING_UNAVAILABLE = 3,
        ITEM_UNAVAILABLE = 4,
        DEVELOPER_ERROR = 5,
        ERROR = 6,
        ALREADY_OWNED = 7,
        ITEM_NOT_OWNED = 8
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public override void Init(List<string> productIdList)
    {
        base.Init(productIdList);
        // Listen to fulfillment events:
        GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += QueryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchaseFailedEvent;

        // Set this to true to enable logging of the up the Google In App Billing
        GoogleIAB.enableLogging(false);
        GoogleIAB.init(LocaleConfig.GooglePlayPublicKey);
        // BillingSupportedEvent reads productIds to query the inventory.
        productIds = productIdList.ToArray();
    }
    /// <summary>
    /// 아이템 구매
    /// </summary>
    public override void Purchase(string productID)
    {
        base.Purchase(productID);
        GoogleIAB.purchaseProduct(productID);
    }

    public override void Purchased(bool isSucceed, int responseCode, string token)
    {
        // The base sets purchaseCode first, and ConsumePurchaseSucceededEvent later reads it to
        // build the final result.
        base.Purchased(isSucceed, responseCode, token);

        // 구매 실패이고 중복 구매가 아닌 경우
        if (isSucceed == false && responseCode != -1)
        {
            return;
        }
        GoogleIAB.consumeProduct(token);
    }
    
    #region - Delegate -
    /// <summary>
    /// 인앱 결재 초기화
    /// </summary>
    private void BillingSupportedEvent()
    {
        // Initialization counts as successful only once the inventory query returns, not when
        // billing is reported as supported.
        GoogleIAB.queryInventory(productIds);
    }
    private void BillingNotSupportedEvent(string error)
    {
        Debug.LogError("IAP_Google.BillingNotSupportedEvent(): " + error);
        // 초기화 실패
        var initialized = new IAPController.Initialized();
        initialized.isSucceed = false;
        // Initialization results go through syncMessageQueue, whereas purchase results are
        // dispatched directly.
        GameSystem.syncMessageQueue.Enqueue(initialized);
    }
    private void QueryInventorySucceededEvent(List<GooglePurchase> 
        purchases, List<GoogleSkuInfo> skuDetails)
    {
        // 초기화 성공
        var initialized = new IAPController.Initialized();
        initialized.isSucceed = true;
        GameSystem.syncMessageQueue.Enqueue(initialized);
    }
    private void QueryInventoryFailedEvent(string error)
    {
        Debug.LogError("IAP_Google.QueryInventoryFailedEvent(): " + error);
        // 초기화 실패
        var initialized = new IAPController.Initialized();
        initialized.isSucceed = false;
        GameSystem.syncMessageQueue.Enqueue(initialized);
    }

    private void PurchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
    {
    }
    private void PurchaseSucceededEvent(GooglePurchase purchase)
    {
        // The receipt is saved before the response goes out, so it persists until
        // ConsumePurchaseSucceededEvent removes it.
        Model.iapInfo.AddIAPRecord(purchase.productId, purchase.originalJson, purchase.signature);
        Model.iapStorage.Save();

        var response = new IAPController.PurchaseResponse()
        {
            isSucceed = true,
            productId = purchase.productId,
            signature = purchase.signature,
            originalJson = purchase.originalJson
        };
        GameSystem.Dispatch(response);
    }

    private void PurchaseFailedEvent( string error)
    {
        // The error is expected as "text:code", and tokens[1] is parsed by name or number, so
        // "x:-1005" gives USER_CANCELLED_2. Fewer than two tokens or an unknown name throws, and
        // an undefined number falls to default.
        var tokens = error.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
        GoogleErrorCode errorCode = (GoogleErrorCode)Enum.Parse(typeof(GoogleErrorCode), tokens[1]);
        switch (errorCode)
        {
            case GoogleErrorCode.USER_CANCELLED_2:
            case GoogleErrorCode.USER_CANCELLED:
                // A cancel for a product that still has a stored receipt resends that receipt as a
                // success, so an earlier unconsumed purchase is still delivered.
                if (Model.iapInfo.records.ContainsKey(this.productId))
                {
                    var record = Model.iapInfo.records[this.productId];

                    var response = new IAPController.PurchaseResponse()
                    {
                        isSucceed = true,
                        productId = record.productId,
                        signature = record.signature,
                        originalJson = record.originalJson
                    };
                    GameSystem.Dispatch(response);
                }
                else
                {
                    purchaseCode = PurchaseCode.Failed;
                    var purchased = new IAPController.Purchased()
                    {
                        code = PurchaseCode.Failed
                    };
                    GameSystem.Dispatch(purchased);
                }
                break;

            case GoogleErrorCode.ALREADY_OWNED:
                if (Model.iapInfo.records.ContainsKey(this.productId))
                {
                    var record = Model.iapInfo.records[this.productId];
                    // ALREADY_OWNED with a stored receipt is treated as a success and resends that
                    // receipt.
                    purchaseCode = PurchaseCode.Success;
                    var response = new IAPController.PurchaseResponse()
                    {
                        isSucceed = true,
                        productId = record.productId,
                        signature = record.signature,
                        originalJson = record.originalJson
                    };
                    GameSystem.Dispatch(response);
                }
                else
                {
                    purchaseCode = PurchaseCode.Failed;
                    // Without a stored receipt the product is consumed by its id with purchaseCode
                    // Failed, so the consume result reports isSucceed false.
                    GoogleIAB.consumeProduct(this.productId);
                }
                break;

            default:
                purchaseCode = PurchaseCode.Failed;
                var failed = new IAPController.Purchased()
                {
                    code = PurchaseCode.Failed
                };
                GameSystem.Dispatch(failed);
                break;
        }
    }

    private void ConsumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        // The signature is read before the record is removed; without a record it is empty.
        var record = Model.iapInfo.records.GetOrDefault(purchase.productId);
        string signature = (record != null) ? record.signature : string.Empty;
        Model.iapInfo.RemoveIAPRecord(purchase.productId);
        Model.iapStorage.Save();

        // isSucceed is true only for Success or DuplicateReceipt.
        var purchased = new IAPController.Purchased()
        {
            isSucceed = (this.purchaseCode == PurchaseCode.Success || this.purchaseCode == PurchaseCode.DuplicateReceipt),
            code = this.purchaseCode,
            productId = purchase.productId,
            signature = signature
        };
        GameSystem.Dispatch(purchased);
    }

    private void ConsumePurchaseFailedEvent(string error)
    {
        // A consume failure always reports PurchaseError and leaves the stored receipt in place.
        var purchased = new IAPController.Purchased()
        {
            code = PurchaseCode.PurchaseError
        };
        GameSystem.Dispatch(purchased);
    }
    #endregion
}
