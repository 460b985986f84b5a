using UnityEngine;
using System;
using System.Collections.Generic;
using Melvezo;

/// <summary>
/// Holds unconsumed purchase receipts keyed by productId. They are persisted so a receipt can be
/// delivered again until it is consumed.
/// </summary>
public class IAPInfo
{
    /// <summary>
    /// productId / 원본 JSON / Signature
    /// </summary>    
    public Dictionary<string, IAPRecord> records = new Dictionary<string, IAPRecord>();

    public class IAPRecord
    {
        public string productId;
        public string originalJson;
        public string signature;
    }
    
    #region - Serialize/Deserialize -
    /// <summary>
    /// 직렬화 처리
    /// </summary>
    public void Deserialize(XMLInStream stream)
    {
        // Records are cleared only when the IAPRecords element exists; otherwise the current
        // entries are kept.
        if (stream.Has("IAPRecords"))
        {
            stream.Start("IAPRecords");
            records.Clear();

            var children = stream.SubStreamList;
            for (int i = 0; i < children.Count; i++)
            {
                XMLInStream child = children[i];

                IAPRecord iapRecord = new IAPRecord();

                string productId = string.Empty;
                child.AttributeOptional("ProductId", ref productId);
                iapRecord.productId = productId;
                // A record is dropped if any of the three values is missing, or if the JSON or
                // signature fails to decode, because Base64Decode returns empty on failure.
                if( string.IsNullOrEmpty(iapRecord.productId) )
                    continue;

                string originalJson = string.Empty;
                child.AttributeOptional("OriginalJson", ref originalJson);
                iapRecord.originalJson = Helper.Base64Decode(originalJson);
                if( string.IsNullOrEmpty(iapRecord.originalJson) )
                    continue;

                string signature = string.Empty;
                child.AttributeOptional("Signature", ref signature);
                iapRecord.signature = Helper.Base64Decode(signature);
                if( string.IsNullOrEmpty(iapRecord.signature) )
                    continue;

                // When product ids repeat in the stream, the last record read wins.
                records.AddOrUpdate(iapRecord.productId, iapRecord);
            }
            stream.End();
        }
    }

    /// <summary>
    /// 직렬화 처리
    /// </summary>
    public void Serialize(XMLOutStream stream)
    {
        stream.Start("IAPRecords");
        foreach (var pair in records)
        {
            stream.Start("Record");

            // The product id is written plain, while the JSON and signature are Base64-encoded and
            // decoded again in Deserialize. An empty value stays empty and is skipped on load.
            stream.Attribute("ProductId", pair.Key);
            stream.Attribute("OriginalJson", Helper.Base64Encode(pair.Value.originalJson));
            stream.Attribute("Signature", Helper.Base64Encode(pair.Value.signature));

            stream.End();
        }
        stream.End();
    }
    #endregion

    #region - Record -
    /// <summary>
    /// IAPRecord 추가
    /// </summary>
    public void AddIAPRecord(string productId, string originalJson, string signature)
    {
        IAPInfo.IAPRecord record = new IAPInfo.IAPRecord()
        {
            productId = productId,
            originalJson = originalJson,
            signature = signature
        };

        // Dictionary.Add throws ArgumentException if the product already has a record, so the old
        // record must be removed before the same product is added again.
        records.Add(productId, record);
    }

    /// <summary>
    /// 지정한 productId 에 대한 IAPRecord 제거
    /// </summary>
    public void RemoveIAPRecord(string productId)
    {
        // Removing a product that has no record does nothing.
        records.Remove(productId);
    }
    #endregion
}
