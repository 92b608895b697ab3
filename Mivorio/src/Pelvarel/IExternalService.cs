namespace Pelvarel
{
	/// <summary>
	/// Every external SDK wrapper exposes a name, initialization and custom user ID.
	/// </summary>
	public interface IExternalService
	{
		/// <summary>
		/// 外部SDKサービスの名前
		/// </summary>
		string ServiceName { get; set; }

		/// <summary>
		/// 外部サービスの初期化処理を行う
		/// <param name="config">設定値群</param>
		/// </summary>
		void Initialize(EsInitOption initOption, ExternalServiceConfig config);
		
		/// <summary>
		/// CustomIDの登録
		/// </summary>
		/// <param name="userId">用いるCustomID</param>
		void SetCustomUserId(string userId);
	}
}
