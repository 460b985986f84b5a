using System.Collections.Generic;
using Melvezo;
using PathologicalGames;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.Model;

/// <summary>
/// This is a fixed-length item. The first touch on the frame picks the moving tokens nearby, and
/// later input drags them toward the finger until the time runs out or all fingers lift.
/// </summary>
public class GameItem_Magnet : GameItemBase, IGameItem
{
    private const float detectRange = 1.2f;
    private const float duration = 6f;
    private const string spawnPrefabName = "Effect_Ring_Magnet_01";
    private const string itembuttonName = "Item_Magnet_Button";
    private const string widgetParentName = "Effect_Ring_ItemMagnet_01";
    
    private enum State
    {
        Targetting, 
        Dragging,
    }

    private State state;

    private List<Rigidbody> tokens = new List<Rigidbody>();
    private Vector3 magnetPos;
    private readonly ParticleSystem PS;
    private Transform effectMagnetSpanwedInstance;
    /// <summary>
    /// Counts presses minus releases. This count tells a single-finger start and the last finger's
    /// release apart.
    /// </summary>
    private int fingerCount;

    public GameItem_Magnet() :
        base(gameData.itemMagnet, itembuttonName, widgetParentName)
    {
        PS = Repository.FindComponentOf<ParticleSystem>(spawnPrefabName);
    }

    public GameItemDurationType DurationType
    {
        get
        {
            return GameItemDurationType.FixedLength;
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

        return GameItemState.Ok;
    }

    public override void Begin(WaterTank waterTank)
    {
        base.Begin(waterTank);
        
        FadeOutButton();
    }

    public override void End(WaterTank waterTank, bool endByTimer)
    {
        base.End(waterTank, endByTimer);

        tokens.Clear();
        // State and targets are reset here so the next use starts again at target selection.
        state = State.Targetting;

        if (null != effectMagnetSpanwedInstance)
        {
            PoolManager.Pools["All"].Despawn(effectMagnetSpanwedInstance);
            effectMagnetSpanwedInstance = null;
        }

        fingerCount = 0;
        
        if (0 < GetItemCount() || IsUnlimitedStageItem())
        {
            FadeInButton();
        }
        
        if (null != gameEffectTimer)
        {
            gameEffectTimer.gameObject.SetActive(false);
        }
    }

    public bool ProcessInput(WaterTank waterTank, UIEEventDispatcher.Pressed arg, RaycastHit hit)
    {
        fingerCount += arg.Enabled ? 1 : -1;
        switch (state)
        {
            case State.Targetting:
                // Targeting starts only on a fresh single-finger press on the frame collider.
                if (hit.collider != null && hit.collider.name == "FrameBoxInput" && arg.Enabled && fingerCount == 1)
                {
                    MasterAudio.PlaySound("Item_Magnet");

                    var rigidbodies = waterTank.FindMovingTokensInRange(hit.point, detectRange);
                    if (null != rigidbodies && 0 < rigidbodies.Count)
                    {
                        tokens = rigidbodies;
                        state = State.Dragging;

                        magnetPos = hit.point;

                        if (null != PS)
                        {
                            var clone = PoolManager.Pools["All"].Spawn(PS, magnetPos, Quaternion.identity);
                            if (null != clone)
                            {
                                effectMagnetSpanwedInstance = clone.transform;
                            }
                        }

                        if (null != gameEffectTimer)
                        {
                            gameEffectTimer.gameObject.SetActive(true);
                            // The timer is lengthened by the buff's token-control bonus. Update
                            // ends the drag once the timer stops running.
                            gameEffectTimer.Start(duration + BuffEffectBuffer.Instance.MagnetDuration, false);
                        }

                        // The item is used up only when tokens were caught. A miss sets finished
                        // below without spending the item.
                        DecreaseItemCount();
                        
                        return true;
                    }

                    IsStarting = true;
                }
                break;

            case State.Dragging:
                if (arg.Enabled)
                {
                    magnetPos = hit.point;
                }
                else
                {
                    if (0 == fingerCount)
                    {
                        IsStarting = true;
                    }
                }
                
                return true;
        }

        return false;
    }
    
    public override void Update(WaterTank waterTank, UnityEngine.Camera mainCamera, float deltatime)
    {
        base.Update(waterTank, mainCamera, deltatime);
        
        // The drag ends when the timer stops.
        if (state == State.Dragging && null != gameEffectTimer && !gameEffectTimer.IsPlaying)
        {
            IsStarting = true;
            return;
        }
        
        var touch = GameItemUtil.GetInput();
        // The drag also ends when no input object is found.
        if (null == touch)
        {
            if (state == State.Dragging)
            {
                IsStarting = true;
            }

            return;
        }
        
        if (state == State.Dragging)
        {
            Ray ray = mainCamera.ScreenPointToRay(touch.pos);
            RaycastHit hit;
            if (GameItemUtil.Raycast(ray, out hit))
            {
                magnetPos = hit.point;
            }

            var target = magnetPos;
            target.y += TempVariable.ItemUseExtraHeight.zoomInHeight;
            
            for (var i = 0; i < tokens.Count; ++i)
            {
                var rigidbody = tokens[i];
                var vec = target - rigidbody.position;
                var dist = vec.magnitude;

                // Within 1.5 units, a damping force against velocity grows as the token comes
                // closer. For example, at a distance of 0.75 it is -0.5 × velocity. This keeps
                // tokens from overshooting.
                if (dist < 1.5f)
                {
                    var middle = 1.0f - (dist / 1.5f);
                    rigidbody.AddForce(rigidbody.velocity * -middle, ForceMode.Force);
                }

                // The velocity change each frame is capped, so far tokens do not jump.
                var accel = Vector3.ClampMagnitude(vec, TempVariable.ItemUseExtraHeight.magnetMaxAcceleration);
                rigidbody.AddForce(accel, ForceMode.VelocityChange);
            }

            if (null != effectMagnetSpanwedInstance)
            {
                // The effect moves 80% of the way toward the target each frame to smooth its
                // motion.
                effectMagnetSpanwedInstance.position = Vector3.Lerp (effectMagnetSpanwedInstance.position, target, 0.8f);
            }
        }
    }
}
