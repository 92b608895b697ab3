/*
 * Progress states of an achievement; NotYet is an alias of Normal, so both are 0.
 */
namespace Domain
{

    public enum AchievementState
    {
        Normal,
        NotYet = Normal,

        /// 완료펑펑
        Completed,
        
        /// 보상수령!
        Rewarded
    }

}
