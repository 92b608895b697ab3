namespace Domain
{
    /// <summary>
    /// The effect a buff applies, per the notes beside each value.
    /// </summary>
    public enum BuffType
    {
        ProceedsBonus, //수익 보너스
        ProceedsBonusBySite, //자리별 수익 보너스
        Proceeds = ProceedsBonusBySite,
        AddProceeds = ProceedsBonusBySite,
        CircleChangeProceeds = ProceedsBonusBySite,
        ProductTimeReduce, //수확 시간 감소
        Time = ProductTimeReduce,
        CircleChangeProductTime = ProductTimeReduce,
        UpgradeCostDiscount, //업그레이드 비용 할인
        DecreaseUpgradeCost = UpgradeCostDiscount,
        AddProceedsWithLoseMiniGameChance,
        DecreaseRescueCost,
    }
}
