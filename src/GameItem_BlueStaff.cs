using Melvezo;
using PathologicalGames;
using UnityEngine;
using static WaterToss.GameData;
using static WaterToss.Model;

/// <summary>
/// This is an instant item. It sets off the goal action on every active blue token, then blocks
/// reuse for a fixed cool-down.
/// </summary>
public class GameItem_BlueStaff : GameItemBase, IGameItem
{
    private const string itembuttonName = "Item_BlueStaff_Button";
    private const string spawnPrefabName = "Effect_Ring_ItemBlueStaff_01";
    private const string spawnPrefabName2 = "Effect_Ring_BlueStaff_01";
    private const string toyPrefabName1 = "Obstacle_Blue_3_Prefab";
    private const string widgetParentName = "ItemButton_2x";
    private const string poolName = "WaterToy";

    private const float zdistance = -6f;
    private const float duration = 3f;
    
    private readonly ParticleSystem PS;
    private float timer;
    private bool running;

    public GameItem_BlueStaff() :
        base(gameData.itemBomb, itembuttonName, spawnPrefabName)
    {
        PS = Repository.FindComponentOf<ParticleSystem>(spawnPrefabName2);
    }

    public GameItemDurationType DurationType
    {
        get
        {
            return GameItemDurationType.Instant;
        }
    }

    Item IGameItem.ItemData
    {
        get
        {
            return ItemData;
        }
    }

    public override void Reset()
    {
        base.Reset();

        timer = 0;
        running = false;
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

        if (running)
        {
            return GameItemState.CoolTime;
        }
        
        // The item cannot be used without blue tokens, and Begin indexes this key without a check.
        if (!waterTank.waterTokens.ContainsKey(WaterToken.ColorType.Blue))
        {
            return GameItemState.NoBlueWalls;
        }
        
        return GameItemState.Ok;
    }

    public override void Begin(WaterTank waterTank)
    {
        base.Begin(waterTank);

        var targets = waterTank.waterTokens[WaterToken.ColorType.Blue];
        foreach (var token in targets)
        {
            // Inactive tokens are skipped so their goal action does not fire.
            if (!token.gameObject.activeSelf)
            {
                continue;
            }
            
            token.TriggerGoalAction();
        }

        if (null != PS)
        {
            var mainCamera = UnityEngine.Camera.main;
            var touch = GameItemUtil.GetInput();

            // The camera's z is negated and zdistance is added to give a depth for
            // ScreenToWorldPoint. For example, a camera at z -10 gives depth 10 + (-6) = 4.
            var z = -mainCamera.transform.position.z + zdistance;
            var spawnPos = new Vector3(touch.pos.x, touch.pos.y, z);
            spawnPos = mainCamera.ScreenToWorldPoint(spawnPos);
            PoolManager.Pools["All"].Spawn(PS, spawnPos, Quaternion.identity);
        }

        DecreaseItemCount();

        FadeOutButton();

        timer = 0f;
        // running makes IsUsable return CoolTime until the timer reaches duration in Update.
        running = true;

        if (null != gameEffectTimer)
        {
            gameEffectTimer.gameObject.SetActive(true);
            gameEffectTimer.Start(duration, false); 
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

        if (!running)
        {
            return;
        }

        timer += deltatime;
        
        if (duration <= timer)
        {
            // The button returns only if items are left or the stage allows unlimited use.
            if (0 < GetItemCount() || IsUnlimitedStageItem())
            {
                FadeInButton();
            }

            running = false;

            if (null != gameEffectTimer)
            {
                gameEffectTimer.gameObject.SetActive(false);
            }
        }
    }
}
