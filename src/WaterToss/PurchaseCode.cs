namespace WaterToss.Protocol
{
    /// <summary>
    /// Result of a cash (in-app) purchase as reported to the purchase popup.
    /// </summary>
    public enum PurchaseCode
    {
        Success,
        Failed,
        DuplicateReceipt,
        PurchaseError,
    }
}
