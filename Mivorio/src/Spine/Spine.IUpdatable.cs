namespace Spine
{
	/// <summary>
	/// 外部からの更新要求に答えるインターフェース
	/// </summary>
	public interface IUpdatable
	{
		/// <summary>
		/// Takes no arguments, so implementers must read any time or state themselves.
		/// </summary>
		void Update();
	}
}
