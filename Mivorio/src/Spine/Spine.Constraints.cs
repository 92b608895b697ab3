namespace Spine
{
	/// <summary>
	/// 位置や回転など何かしらの制約条件のインターフェース
	/// </summary>
	public interface IConstraint : IUpdatable
	{
		/// <summary>
		/// Order is get-only, so only implementers decide its value.
		/// </summary>
		int Order { get; }
	}
}
