namespace Domain
{
    /// <summary>
    /// 정기(주간) 이벤트의 처리를 담당한다.
    /// <para>이벤트에 대기, 시작, 종료 등이 존재하므로 상태의 개념이 필요하다.</para>
    /// </summary>
    public interface IFunEventHandler
    {
        /// <summary>
        /// Lifecycle order: Initialize, ParseParam, OnStart, then OnParamChanged when params
        /// change, and OnStop at the end.
        /// </summary>
        bool IsValid { get; }

        void Initialize(FunEventEntry entry, object arg);

        void ParseParam();

        void OnStart();

        /// <summary>
        /// Invoked when parameters are changed. (After Params parsed, OnStart invoked before)
        /// </summary>
        void OnParamChanged();

        void OnStop();

        IFunEventAffector GetAffector();
    }
}
