/*
 * Three enums set how a path constraint places, rotates and spaces its bones along a path.
 */
namespace Spine
{
	/// <summary>接続の位置設定方法</summary>
	public enum PositionMode
	{
		/// <summary>接続の位置をパスから直接取得する方式(デフォ値)</summary>
		Fixed,
		/// <summary>
		/// Position is read as a fraction of the path length.
		/// </summary>
		Percent
	}

	/// <summary>接続の回転情報の設定方法</summary>
	public enum RotateMode
	{
		Tangent,
		Chain,
		ChainScale
	}

	/// <summary>接続の間隔設定方法</summary>
	public enum SpacingMode
	{
		/// <summary>接続の間隔を長さから取得する方式(デフォ値)</summary>
		Length,
		/// <summary>接続の間隔を固定化する方式</summary>
		Fixed,
		/// <summary>接続の間隔を比率から取得する方式</summary>
		Percent
	}
}
