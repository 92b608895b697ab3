namespace Domain
{
    /// 퀘스트의 외부 인터페이스
    public interface IQuest
    {
        /// <summary>
        /// Read-only view of a quest's state.
        /// </summary>
        int DataId { get; }

        QuestState State { get; }
    }
}
