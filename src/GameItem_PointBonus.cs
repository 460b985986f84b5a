using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.Model;

/// <summary>
/// This is a one-time item for each stage. It sets a points multiplier that the point gains read.
/// </summary>
public class GameItem_PointBonus : GameItemBase, IGameItem
{
    /// <summary>
    /// This constant is not read here. Begin writes the multiplier values 2 and 4 itself.
    /// </summary>
    private const int multiplier = 2;
    private const string itembuttonName = "Item_PointBonus_Button";
    private const string widgetParentName = "Effect_Ring_ItemMile2x_01";

    public GameItem_PointBonus() :
        base
        (
            gameData.itemStarBonus,
            null,
            null
        )
    {
    }

    public GameItemDurationType DurationType
    {
        get
        {
            return GameItemDurationType.OneTime;
        }
    }

    Item IGameItem.ItemData
    {
        get
        {
            return ItemData;
        }
    }

    public override GameItemState IsUsable(WaterTank waterTank)
    {
        GameItemState ret = base.IsUsable(waterTank);

        if (ret != GameItemState.Ok)
        {
            return ret;
        }

        if (stageInfo.StageClear)
        {
            return GameItemState.StageCleared;
        }
        
        // onePointBonusUsed allows only one use, which stays blocked while the flag is set.
        if (waterTank.pointBonusUsed)
        {
            return GameItemState.OneTimeUsed;
        }
        
        return GameItemState.Ok;
    }

    public override void Begin(WaterTank waterTank)
    {
        base.Begin(waterTank);

        DecreaseItemCount();

        waterTank.pointBonusUsed = true;

        // The chance is a percent. For example, a chance of 25 gives a multiplier of 4 in about a
        // quarter of uses and 2 in the rest.
        if (Random.Range(0f, 100f) < BuffEffectBuffer.Instance.GoldDoubleProbabilitu)
        {
            waterTank.pointBonusMultiplier = 4;
        }
        else
        {
            waterTank.pointBonusMultiplier = 2;
        }
    }
    
    public override void End(WaterTank waterTank, bool useCancel)
    {
        base.End(waterTank, useCancel);
    }

    public bool ProcessInput(WaterTank waterTank, UIEEventDispatcher.Pressed arg, RaycastHit hit)
    {
        return false;
    }

    public override void Update(WaterTank waterTank, UnityEngine.Camera mainCamera, float deltatime)
    {
        base.Update(waterTank, mainCamera, deltatime);
    }
}
