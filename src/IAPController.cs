using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using WaterToss.Protocol;

/// <summary>
/// Routes IAP messages to a single IAPBase. Outside the editor, RequestInit must be handled before
/// any purchase message, since iap is only created there.
/// </summary>
public class IAPController : Melvezo.Module
{
    /// <summary>
    /// IAP 초기화 요청
    /// </summary>
    public class RequestInit : Melvezo.MessageBase
    {
        public List<string> productIds;
    }

    /// <summary>
    /// IAP 초기화 결과
    /// </summary>
    public class Initialized : MessageBase
    {
        public bool isSucceed;
    }

    /// <summary>
    /// 상품 구매 요청
    /// </summary>
    public class PurchaseRequest : MessageBase
    {
        public string productId;
    }

    /// <summary>
    /// 상품 구매 요청 결과
    /// </summary>
    public class PurchaseResponse : Melvezo.MessageBase
    {
        public bool isSucceed;
        public string productId;
        public string signature;
        public string originalJson;
    }

    /// <summary>
    /// 상품 구매 결과
    /// </summary>
    public class Purchased : Melvezo.MessageBase
    {
        public bool isSucceed;
        public PurchaseCode code;
        public string productId;
        public string signature;
    }

    /// <summary>
    /// IAP 베이스
    /// </summary>
    IAPBase iap;
    /// <summary>
    /// 초기화 완료 했는지?
    /// </summary>
    bool isInitialized;

    #region - Handler - (IAPController)
    /// <summary>
    /// IAP 초기화 요청 핸들러
    /// </summary>
    [Melvezo.Handler]
    void Handler_InitIAP(RequestInit message)
    {
        // Init runs once and later RequestInit messages are ignored, which also keeps billing
        // events from being subscribed twice.
        if (isInitialized)
        {
            return;
        }
        iap = new IAP_Google();
        iap.Init(message.productIds);
        isInitialized = true;
    }

    /// <summary>
    /// 상품 구매 요청 핸들러
    /// </summary>
    [Melvezo.Handler]
    void Handler_PurchaseRequest(PurchaseRequest request)
    {
        // In the editor no store is contacted; a success response with no signature or JSON is
        // sent straight away.
        if (Application.isEditor)
        {
            var response = new PurchaseResponse()
            {
                isSucceed = true,
                productId = request.productId
            };
            Melvezo.GameSystem.Dispatch(response);
            return;
        }
        iap.Purchase(request.productId);
    }

    /// <summary>
    /// 유저 데이터의 캐시 획득 처리 핸들러
    /// </summary>
    /// <param name="cashPurchased">ParseController.CashPurchased 인스턴스</param>
    [Melvezo.Handler]
    void Handler_ParseController_CashPurchased(ParseController.CashPurchased cashPurchased)
    {
        if (Application.isEditor)
        {
            // The editor result has only isSucceed set, so code keeps its default and productId is
            // null.
            var purchased = new Purchased()
            {
                isSucceed = true
            };
            Melvezo.GameSystem.Dispatch(purchased);
            return;
        }
        // The product id is passed as the token, and IAP_Google consumes with it on success or on
        // a duplicate receipt.
        iap.Purchased(cashPurchased.isServerContactSucceeded, cashPurchased.parseErrorCode, cashPurchased.productId);
    }
    #endregion
}
