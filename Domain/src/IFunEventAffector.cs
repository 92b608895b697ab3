namespace Domain
{
    /// <summary>
    /// 설정되어 있는 대상에게 이벤트에 설정된 능력(Effect)을 적용한다.
    /// GM 툴의 편의성과 코드 아키텍쳐를 위해 능력의 적용 대상과 방법을 구분하였다.
    /// 이것을 담당한다.
    /// </summary>
    public interface IFunEventAffector
    {
        /// <summary>
        /// Applies the event's effect to the target it is given.
        /// </summary>
        void Affect(object target);
    }
}
