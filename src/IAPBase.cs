using UnityEngine;
using System.Collections.Generic;
using Melvezo;
using WaterToss.Protocol;

/// <summary>
/// 인앱 결재 베이스
/// (각 플랫폼별로 오버라이드해서 사용)
/// </summary>
public abstract class IAPBase
{
    /// <summary>
    /// purchase code
    /// </summary>
    protected PurchaseCode purchaseCode;
    /// <summary>
    /// 상품 제품 ID
    /// </summary>
    protected string productId;

    /// <summary>
    /// 초기화
    /// </summary>
    public virtual void Init(List<string> productIds)
    {
    }

    /// <summary>
    /// 아이템 구매
    /// </summary>
    public virtual void Purchase(string productID)
    {
        // Stored because later failure callbacks carry no product id and read this one instead.
        this.productId = productID;
    }

    /// <summary>
    /// 아이템 구매 결과
    /// </summary>
    public virtual void Purchased(bool isSucceed, int responseCode, string token)
    {
        // A responseCode of -1 marks a duplicate receipt and dispatches nothing here, leaving the
        // outcome to the subclass. -2 and any other failure code dispatch a failed Purchased at
        // once.
        if (!isSucceed)
        {
            if (responseCode == -1)
            {
                purchaseCode = PurchaseCode.DuplicateReceipt;
            }
            else if (responseCode == -2)
            {
                purchaseCode = PurchaseCode.Failed;
                var purchased = new IAPController.Purchased()
                {
                    code = PurchaseCode.Failed
                };
                Melvezo.GameSystem.Dispatch(purchased);
            }
            else
            {
                purchaseCode = PurchaseCode.PurchaseError;
                var purchased = new IAPController.Purchased()
                {
                    code = PurchaseCode.PurchaseError
                };
                Melvezo.GameSystem.Dispatch(purchased);
            }
        }
        else
        {
            // Success dispatches nothing; purchaseCode is kept for the result reported after
            // consumption.
            purchaseCode = PurchaseCode.Success;
        }
    }   
}
