using UnityEngine;
using Mivorio;
using ICSharpCode.SharpZipLib.Zip;

namespace Mivorio
{
	/// <summary>
	/// ログイン前の準備の結果
	/// </summary>
	public enum PrepareLoginResultCode
	{
		/// <summary>
		/// Values follow declaration order: Success is 0 and every other code is nonzero. Don't
		/// reorder.
		/// </summary>
		Success, // 成功
		VersionLess, // クライアントバージョンが古い
		VersionGreater, // クライアントバージョンが進んでいる
		CannotGetVersion, // クライアントバージョン取得できない
		CannotLoadResource, // 楽曲ファイル読み込みに失敗した
		ServerRegionIsNotAvailable,// サーバを生成できない
		CannotGetServerList, // サーバリスト取得できない
		Maintenance,
		DiskFull, // ディスクの空きが足りない
		TimedOut // 時間内にクライアント準備が完了しなかった
	}
}
