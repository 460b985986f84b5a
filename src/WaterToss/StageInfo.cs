using UnityEngine;
using Melvezo;

namespace WaterToss
{
    public class StageInfo
    {
        public int Id;
        public WaterTank.SimulationType Type;
        public float MaxTime;
        public float ThreeStarTime;
        public float RemainTime;
        public string Text;
        public int CoinCount;
        public bool StageClear;
        public bool Ending;
        public bool NeedToMoveTankObject;
        public bool TimeWarned;
        public bool Dirty;
        public bool StarAchieved;
        public bool SoldMileage;
        public int SoldMileagePoint;
        public bool Complete;
        public int CloudType;
        public int HarvestedPoint;
        public int PreviousHarvestedPoint;
        public float MileageRatio;
        public int CurrentScorePoint;
        public Vector2 MaxWindForce;
        public float MaxWindDuration;

        private bool timeExpanding = false;

        /// <summary>
        /// True only when a timed stage has run its clock down to exactly zero.
        /// </summary>
        public bool StarCondition
        {
            get { return MaxTime > 0 && RemainTime == 0 ? true : false; }
        }

        /// <summary>
        /// Fewer stars the longer the stage took. For example, with MaxTime 60 and ThreeStarTime
        /// 20: under 20 s used gives 3 stars, under 40 s gives 2, otherwise 1.
        /// </summary>
        public int StarCount
        {
            get
            {
                int count;
                if (TimeUsed < ThreeStarTime)
                {
                    count = 3;
                }
                else if (TimeUsed < MiddleStarTime)
                {
                    count = 2;
                }
                else
                {
                    count = 1;
                }

                return count;
            }
        }

        public float MiddleStarTime
        {
            get
            {
                return (MaxTime + ThreeStarTime) * 0.5f;
            }
        }

        public float TimeUsed
        {
            get { return MaxTime - RemainTime; }
        }

        public bool TimeExpanding
        {
            get { return timeExpanding; }
            // Messages are sent only on a real change. Setup writes the backing field directly so
            // a reset sends nothing.
            set
            {
                if (timeExpanding != value)
                {
                    timeExpanding = value;
                    if (timeExpanding)
                    {
                        GameSystem.Dispatch(new TimeExpandingStarted());
                    }
                    else
                    {
                        GameSystem.Dispatch(new TimeExpandingFinished());
                    }
                }
            }
        }

        public class Setted : MessageBase
        {
        }

        public class TimeWarning : MessageBase
        {
        }

        public class TimeExpandingStarted : MessageBase
        {
        }

        public class TimeExpandingFinished : MessageBase
        {
        }

        public class TimeOvering : MessageBase
        {
        }

        public class TimeOvered : MessageBase
        {
        }

        public class HarvestedPointChanged : MessageBase
        {
        }

        /// <summary>
        /// Only Default stages count down, and the clock pauses while time is expanding.
        /// </summary>
        public void Update(float delta)
        {
            if (StageClear || Ending)
            {
                return;
            }

            if (WaterTank.SimulationType.Default == this.Type && 0 < RemainTime && !TimeExpanding)
            {
                RemainTime -= delta;

                if (RemainTime <= 0)
                {
                    // A small positive value is set before sending TimeOvering so the stage is not
                    // yet timed out. A handler that starts time expansion cancels the timeout;
                    // otherwise the clock is zeroed and TimeOvered is sent.
                    RemainTime = 0.001f;

                    GameSystem.Dispatch(new TimeOvering());

                    if (!TimeExpanding)
                    {
                        RemainTime = 0;

                        GameSystem.Dispatch(new TimeOvered());
                    }
                }
                else if (RemainTime <= 30 && !TimeWarned)
                {
                    TimeWarned = true;
                    GameSystem.Dispatch(new TimeWarning());
                }
            }
        }

		public void Setup(int stage, GameData.City citySpec, bool hasTicket, bool restart)
        {
			this.Id = stage;

			this.Type = citySpec.simulationType;

            // On restart the previous MaxTime is kept and extended by 3 s plus the buff offset, so
            // restarts add up.
            if (!restart)
            {
                this.MaxTime = citySpec.timeLimit;
                this.MaxTime += BuffEffectBuffer.Instance.StageTimeLimit;
            }
            else
            {
                this.MaxTime += 3f;
                this.MaxTime += BuffEffectBuffer.Instance.StageRetryTimeBonus;
            }

            this.ThreeStarTime = citySpec.rank3Limit;

            // Pinball stages always get 45 s, overriding the restart and buff adjustments.
            if (Type == WaterTank.SimulationType.Pinball)
            {
                this.MaxTime = 45;
            }

            this.RemainTime = this.MaxTime;

			this.Text = citySpec.name;


            this.NeedToMoveTankObject = false;
            this.Ending = false;
            this.StageClear = false;
            this.SoldMileage = false;
            // Resets per-stage flags. SoldMileagePoint starts at 2 on every setup.
            this.SoldMileagePoint = 2;
			this.timeExpanding = false;
            this.TimeWarned = false;
            this.StarAchieved = false;
            this.Complete = false;



			this.MileageRatio = 1.0f;
			this.PreviousHarvestedPoint = 0;

            ClearPointStats();

            GameSystem.Dispatch(new Setted());
        }

        public void ClearPointStats()
        {
            this.HarvestedPoint = 0;
            this.CurrentScorePoint = 0;
        }

        public int ConvertPointToMileage(int point)
        {
            // Rounds to the nearest whole number, e.g. a ratio of 1.5 with 3 points gives 4.5,
            // which rounds to 4.
            int subTotal = Mathf.RoundToInt(MileageRatio * point);
            return subTotal;
        }
    }
}
