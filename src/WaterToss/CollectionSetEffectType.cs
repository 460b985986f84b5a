/*
 * Names the kinds of buff effect, such as durations, probabilities and gold bonuses.
 */
namespace WaterToss
{
	public enum BuffEffectType
	{
		/// <summary>
		/// Value zero, so an unset field of this type reads as None.
		/// </summary>
		None,
		StageTimeLimit,
		MagnetDuration,
		VortexDuration,
		ClockDuration,
		GoldDoubleProbability,
		AirplaneSpeed,
		BonusGameMultiplier,
		StageRetryTimeBonus,
		BonusGameGold,
		CollectionDropProbability,
	}
}
