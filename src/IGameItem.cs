using UnityEngine;
using WaterToss;

/// <summary>
/// The in-game items the player can use during a stage.
/// </summary>
public enum GameItemType
{
	Magnet,
	Vortex,
	TimeBonus,
	PointBonus,
	BlueStaff,
}

/// <summary>
/// Whether an item can be used now, and why not.
/// </summary>
public enum GameItemState
{
	Ok,
	Cant,
	ZeroCount,
	OneTimeUsed,
	StageCleared,
	NoBlueWalls,
	CoolTime,
}

/// <summary>
/// How long an item works once used: once at use, for a fixed time, or at once and for good.
/// </summary>
public enum GameItemDurationType
{
	OneTime,
	FixedLength,
	Instant,
}

/// <summary>
/// An item as WaterTossController drives it: checked, begun, fed touches, updated and ended.
/// IsStarting turns true when the item asks to be ended.
/// </summary>
public interface IGameItem
{
	GameData.Item ItemData { get; }
	GameItemDurationType DurationType { get; }
	bool IsStarting { get; }

	GameItemState IsUsable(WaterTank tank);
	void Reset();
	void Begin(WaterTank tank);
	void End(WaterTank tank, bool isCollectd);
	void Update(WaterTank tank, Camera uiCamera, float deltaTime);
	bool ProcessInput(WaterTank tank, UIEEventDispatcher.Pressed press, RaycastHit hit);
}
