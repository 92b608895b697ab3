/*
 * Stores a player's progress on one achievement as a protobuf record and builds a new record
 * whenever that progress changes, rather than changing the current one. Create builds a record
 * from starting counters. Each GetUpdated overload folds a number into one counter: gold for
 * gold-amount achievements, the integer counter for the other types. Every path sends the counters
 * through CalcProgress to get a percentage from 0 to 100. Reaching 100 sets Completed and stamps
 * the current UTC time; anything lower sets NotYet with DateTime.MinValue.
 */
using System;
using System.Numerics;
using ProtoBuf;

namespace Domain
{
    [ProtoContract]
    public class UcAchievement
    {
        [ProtoMember(1)]
        public AchievementState State { get; set; }
        [ProtoMember(2)]
        public int Value { get; set; }
        [ProtoMember(3)]
        public BigInteger GoldValue { get; set; }
        [ProtoMember(4)]
        public DateTime CompletedTime { get; set; }

        internal static UcAchievement Create(AchievementData data, BigInteger newGoldValue, int newValue)
        {
            int progress = CalcProgress(data, newGoldValue, newValue);
            var newState = progress < 100 ? AchievementState.NotYet : AchievementState.Completed;
            var newCompletedTime = progress < 100 ? DateTime.MinValue : DateTime.UtcNow;

            return new UcAchievement
            {
                State = newState,
                Value = newValue,
                GoldValue = newGoldValue,
                CompletedTime = newCompletedTime,
            };
        }

        /// <summary>
        /// Only gold-amount achievements are updated here; any other type gets this same instance
        /// back, so callers must choose the overload that matches the type. Max keeps the larger
        /// value, Add sums, and any other op replaces: GoldValue 40 with Add 25 gives 65.
        /// </summary>
        internal UcAchievement GetUpdated(AchievementData data, BigInteger updateValue, ValueOpType opType)
        {
            if (data.Type != AchievementType.GoldAmount)
                return this;

            BigInteger newGoldValue = GoldValue;
            switch (opType)
            {
                case ValueOpType.Max:
                    if (newGoldValue < updateValue)
                        newGoldValue = updateValue;
                    break;
                case ValueOpType.Add:
                    newGoldValue += updateValue;
                    break;
                default:
                    newGoldValue = updateValue;
                    break;
            }

            int progress = CalcProgress(data, newGoldValue, Value);
            var newState = progress < 100 ? AchievementState.NotYet : AchievementState.Completed;
            // The time is recomputed on every update, so an already completed achievement is
            // stamped again with the current time.
            var newCompletedTime = progress < 100 ? DateTime.MinValue : DateTime.UtcNow;

            return new UcAchievement
            {
                State = newState,
                Value = Value,
                GoldValue = newGoldValue,
                CompletedTime = newCompletedTime,
            };
        }

        /// <summary>
        /// This is the counterpart for every non-gold type; a gold-amount achievement gets this
        /// instance back unchanged, and GoldValue is carried over as is.
        /// </summary>
        internal UcAchievement GetUpdated(AchievementData data, int updateValue, ValueOpType opType)
        {
            if (data.Type == AchievementType.GoldAmount)
                return this;

            int newValue = Value;
            switch (opType)
            {
                case ValueOpType.Max:
                    if (newValue < updateValue)
                        newValue = updateValue;
                    break;
                case ValueOpType.Add:
                    newValue += updateValue;
                    break;
                default:
                    newValue = updateValue;
                    break;
            }

            int progress = CalcProgress(data, GoldValue, newValue);
            var newState = progress < 100 ? AchievementState.NotYet : AchievementState.Completed;
            var newCompletedTime = progress < 100 ? DateTime.MinValue : DateTime.UtcNow;

            return new UcAchievement
            {
                State = newState,
                Value = newValue,
                GoldValue = GoldValue,
                CompletedTime = newCompletedTime,
            };
        }

        /// <summary>
        /// For gold below the goal, 30 of 120 gives 3000/120 = 25, and reaching the goal gives 100.
        /// ClearChapterInTime treats the goal as an upper bound: 50 against 60 gives 100, while 70
        /// gives 0. Other types take an integer percentage, so 7 of 10 gives 70.
        /// </summary>
        private static int CalcProgress(AchievementData data, BigInteger goldValue, int value)
        {
            int progress = 0;
            if (data.Type == AchievementType.GoldAmount)
                progress = goldValue < data.GoalGold ? (int)((goldValue * 100) / data.GoalGold) : 100;
            else if (data.Type == AchievementType.ClearChapterInTime)
                progress = value <= data.GoalValue ? 100 : 0;
            else
                progress = (value * 100) / data.GoalValue;

            // The clamp caps overshoot such as 15 of 10 (150) at 100 and lifts negative results to
            // 0.
            return MathfZ.Clamp(progress, 0, 100);
        }

        /// <summary>
        /// This reads the percentage from the stored counters without building a new record.
        /// </summary>
        public int GetProgress(AchievementData data)
        {
            return CalcProgress(data, GoldValue, Value);
        }
    }
}
