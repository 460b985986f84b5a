using System;
using System.Collections.Generic;
using UnityEngine;

namespace WaterToss
{
	public class BuffEffect {
		// ================================
		//  외부에서 취할 때 사용될 함수들
		// ================================
		static Dictionary<BuffEffectType, BuffEffect> dicInstance = new Dictionary<BuffEffectType, BuffEffect>();
		/// <summary>
		/// Returns one cached instance per type, so the description is built only on the first Get
		/// for that type and reused afterwards.
		/// </summary>
		public static BuffEffect Get(BuffEffectType type) {
			if (dicInstance.ContainsKey(type) == true)
				return dicInstance[type];

			BuffEffect instance = new BuffEffect(type);
			dicInstance[type] = instance;

			return instance;
		}
		// ================================
		// property
		// ================================
		// 효과 종류
		BuffEffectType mType;
		public BuffEffectType Type { get { return mType; } private set { mType = value; } }

		// 설명
		string mDescription;
		public string Description { get { return mDescription; } private set { mDescription = value; } }



		// ================================
		//  생성되는 곳
		// ================================
		private BuffEffect(BuffEffectType type) {
			Type        = type;
			// The description is formatted once at construction and never refreshed, so it keeps
			// whatever text Model.strings returned at that moment.
			Description = GetDescription();
		}

		/// <summary>
		/// These per-unlock step values feed both the description text and
		/// BuffEffectBuffer's totals, so changing one changes the displayed number and the
		/// applied bonus together.
		/// </summary>
		public const float AIRPLANE_SPEED           = 10.0f;
		public const float STAGE_RETRY_TIME_BONUS   =	0.5f;
		public const float GOLD_DOUBLE              =	5.0f;
		public const float STAGE_TIME_LIMIT         =	0.5f;
		public const float VORTEX_TIME              =	0.5f;
		public const float FEVER_DURATION           =	1.0f;	
		public const float MAGNET_DURATION          =	0.5f;	
		public const float BONUS_GAME_MULTIPLIER    =	5.0f;	
		public const int   BONUS_GAME_GOLD          =	50;	
		public const float COLLECTION_DROP_RATE     =	5.0f;	

		// CSCollectionSet에서 아이템 세트 효과 표시할 때 사용됩니다.
		string GetDescription() {
			// The numeric keys select localized format strings; each case passes the same constant
			// the buffer multiplies, so the shown value matches one unlock.
			switch (Type) {
				case BuffEffectType.AirplaneSpeed            : { return Model.strings.Format(2033293349u, new object[] { AIRPLANE_SPEED }); }
				case BuffEffectType.BonusGameGold            : { return Model.strings.Format(4134167488u, new object[] { BONUS_GAME_GOLD }); }
				case BuffEffectType.BonusGameMultiplier      : { return Model.strings.Format(842421607u, new object[] { BONUS_GAME_MULTIPLIER }); }
				case BuffEffectType.ClockDuration            : { return Model.strings.Format(2949314762u, new object[] { FEVER_DURATION }); }
				case BuffEffectType.CollectionDropProbability: { return Model.strings.Format(2915619865u, new object[] { COLLECTION_DROP_RATE }); }
				case BuffEffectType.GoldDoubleProbability    : { return Model.strings.Format(2506974710u, new object[] { GOLD_DOUBLE }); }
				case BuffEffectType.MagnetDuration           : { return Model.strings.Format(717738335u, new object[] { MAGNET_DURATION }); }
				case BuffEffectType.StageRetryTimeBonus      : { return Model.strings.Format(376626022u, new object[] { STAGE_RETRY_TIME_BONUS }); }
				case BuffEffectType.StageTimeLimit           : { return Model.strings.Format(1421974719u, new object[] { STAGE_TIME_LIMIT }); }
				case BuffEffectType.VortexDuration           : { return Model.strings.Format(3999420676u, new object[] { VORTEX_TIME }); }
				// An enum value with no case gets an empty description.
				default: { return string.Empty; }
			}
		}
	}
	
	public class BuffEffectBuffer {
		static BuffEffectBuffer mInstance;
		/// <summary>
		/// Lazily created on first access with no locking, so it assumes access from a single
		/// thread such as Unity's main thread.
		/// </summary>
		public  static BuffEffectBuffer Instance { get { if (mInstance == null) { mInstance = new BuffEffectBuffer(); } return mInstance; } }
		
		// 반드시 미리 초기화해놓기 때문에, null체크 안함
		Dictionary<BuffEffectType, int> mBuff = new Dictionary<BuffEffectType, int>();

		// ================================
		//  게임에 적용하는 로직에서 사용할 함수들
		// ================================
		// 버프의 총 합을 가져옵니다. 여러번 같은 세트효과를 해금할 수 있으므로
		public float StageTimeLimit                 { get { return mBuff[BuffEffectType.StageTimeLimit           ] * BuffEffect.STAGE_TIME_LIMIT         ; } }
		/// <summary>
		/// Each getter returns count times its per-set step, so two unlocks of MagnetDuration give
		/// 2 * 0.5 = 1.0, and none gives 0.
		/// </summary>
		public float MagnetDuration                 { get { return mBuff[BuffEffectType.MagnetDuration          ] * BuffEffect.MAGNET_DURATION          ; } }
		public float VortexDuration                 { get { return mBuff[BuffEffectType.VortexDuration          ] * BuffEffect.VORTEX_TIME              ; } }
		public float ClockDuration                  { get { return mBuff[BuffEffectType.ClockDuration           ] * BuffEffect.FEVER_DURATION           ; } }
		public float GoldDoubleProbabilitu          { get { return mBuff[BuffEffectType.GoldDoubleProbability   ] * BuffEffect.GOLD_DOUBLE              ; } }
		public float AirplaneSpeed                  { get { return mBuff[BuffEffectType.AirplaneSpeed           ] * BuffEffect.AIRPLANE_SPEED           ; } }
		public float BonusGameMultiplier            { get { return mBuff[BuffEffectType.BonusGameMultiplier     ] * BuffEffect.BONUS_GAME_MULTIPLIER    ; } }
		public float StageRetryTimeBonus            { get { return mBuff[BuffEffectType.StageRetryTimeBonus     ] * BuffEffect.STAGE_RETRY_TIME_BONUS   ; } }
		/// <summary>
		/// Integer result: three BonusGameGold unlocks give 3 * 50 = 150.
		/// </summary>
		public int   BonusGameGold                  { get { return mBuff[BuffEffectType.BonusGameGold           ] * BuffEffect.BONUS_GAME_GOLD          ; } }
		public float CollectionDropProbabilitu      { get { return mBuff[BuffEffectType.CollectionDropProbability]	* BuffEffect.COLLECTION_DROP_RATE    ; } }

		/// <summary>
		/// Every enum value is seeded with 0 here, which is why the getters and Add/Remove index
		/// mBuff without checking for the key.
		/// </summary>
		public BuffEffectBuffer() {
			// 버프를 가진개수를 모두 0으로 초기화
			foreach (BuffEffectType val in Enum.GetValues(typeof(BuffEffectType))) {
				mBuff.Add(val, 0);
			}
		}

		// Sets every count back to 0 (GameInfo recounts the complete sets).
		public void Clear() {
			foreach (BuffEffectType val in Enum.GetValues(typeof(BuffEffectType))) {
				mBuff[val] = 0;
			}
		}

		// 해금여부에 따라서 버프수를 늘여줍니다. 늘여주는 것은 확장에 대응하기 위함
		public void Add(BuffEffectType type) {
			// Add throws KeyNotFoundException only for a type missing from the constructor's
			// prefill; every declared enum value is always present, so the indexer never has to
			// create a key.
			mBuff[type]++;
		}

		/// <summary>
		/// The count never drops below zero: removing an effect whose count is already 0 only logs
		/// an error and leaves it at 0.
		/// </summary>
		public void Remove(BuffEffectType onoff) {
			if (mBuff[onoff] == 0) {
				Debug.LogError("BuffEffectBuffer.Remove : buff count is zero.");
			}
			else {
				mBuff[onoff]--;
			}
		}
	}

}
