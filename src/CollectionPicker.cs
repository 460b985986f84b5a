using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Picks collectible rewards at random, with rarity drawn from a weighted table.
/// </summary>
public class CollectionPicker
{
    /// <summary>
    /// Weights for rarities 1 to 4, in that order. They sum to 37, so the rest of the 0..100 roll
    /// yields no rarity.
    /// </summary>
    static readonly float[] DropProbabilityPerRarity = { 20, 10, 5, 2 };

    /// <summary>
    /// Returns a collection with dropLevel 0 for this stage while any of them is still unowned.
    /// Otherwise it draws a rarity and may return null.
    /// </summary>
    public static Collection GetStageRandomCollection(int stage)
    {
        Collection randomCollection = null;

        var collectionList = Model.gameData.dictCollection.Values
                .Select(c => c)
                .ToList()
                .FindAll(c => c.dropBegin <= stage && stage <= c.dropEnd && c.dropLevel == 0);

        // The type-0 pool is used only while at least one entry is missing from the player's
        // collection.
        if (collectionList.Count > 0)
        {
            bool collectionDone = true;
            for (var i = 0; i < collectionList.Count; i++)
            {
                Collection collection = collectionList[i];
                if (!Model.gameInfo.collections.ContainsKey(collection.id))
                {
                    collectionDone = false;
                    break;
                }
            }
            if (collectionDone)
            {
                collectionList.Clear();
            }
        }

        if (collectionList.Count == 0)
        {
            int rarity = 0;
            // The buff shrinks the roll range, which raises the odds of a hit. With a buff of 100
            // the range is 0..50, so the chance of any rarity goes from 37% to 74%.
            float rate = Random.Range(0, 100.0f / (1f + BuffEffectBuffer.Instance.CollectionDropProbabilitu * 0.01f));
            for (var i = 0; i < DropProbabilityPerRarity.Length; i++)
            {
                if (rate <= DropProbabilityPerRarity[i])
                {
                    rarity = i + 1;
                    break;
                }
                rate -= DropProbabilityPerRarity[i];
            }

            // No rarity was hit, so nothing drops this time.
            if (rarity == 0)
            {
                return null;
            }

            collectionList = Model.gameData.dictCollection.Values
                    .Select(c => c)
                    .ToList()
                    .FindAll(c => c.dropBegin <= stage && stage <= c.dropEnd && c.dropLevel == rarity);
            // A rarity can be hit and still have no candidates for this stage, so this can return
            // null.
            if (collectionList.Count == 0)
            {
                return null;
            }
        }

        randomCollection = collectionList[Random.Range(0, collectionList.Count)];

        return randomCollection;
    }

    /// <summary>
    /// Draws a rarity no lower than the requested one, with no stage filter. A rarity of 0 or less
    /// behaves like 1, and a rarity above 4 is clamped to 4.
    /// </summary>
    public static Collection GetRandomVoucherCollection(int rarity)
    {
        Collection randomCollection = null;

        List<Collection> collList = new List<Collection>();
        int droppedRarity = 0;
        // Converts the rarity to an index. For example, rarity 3 gives index 2, so only weights 5
        // and 2 take part and totalRate is 7.
        int minRarity = Mathf.Max(0, Mathf.Min(rarity, DropProbabilityPerRarity.Length) - 1);
        float totalRate = 0.0f;
        for (var i = minRarity; i < DropProbabilityPerRarity.Length; i++) totalRate += DropProbabilityPerRarity[i];
        float rate = Random.Range(0, totalRate);
        for (var i = minRarity; i < DropProbabilityPerRarity.Length; i++)
        {
            if (rate <= DropProbabilityPerRarity[i])
            {
                droppedRarity = i + 1;
                break;
            }
            rate -= DropProbabilityPerRarity[i];
            // This guarantees the last rarity is chosen when the roll falls past every earlier
            // bucket.
            if (i + 1 == DropProbabilityPerRarity.Length)
            {
                droppedRarity = i + 1;
                break;
            }
        }

        if (droppedRarity == 0)
        {
            return null;
        }

        collList = Model.gameData.dictCollection.Values.Select(c => c)
            .ToList()
            .FindAll(delegate (Collection coll) {
                return coll.dropLevel == droppedRarity;
            });

        if (collList.Count == 0)
        {
            return null;
        }

        randomCollection = collList[Random.Range(0, collList.Count)];

        return randomCollection;
    }
}
