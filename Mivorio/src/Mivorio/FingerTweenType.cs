using UnityEngine;
using Mivorio;
using DG.Tweening;

namespace Mivorio {
	/// <summary>
	/// 指のTweenアニメーション
	/// </summary>
	public enum FingerTweenType {
		/// <summary>
		/// None is 0, so an unset value selects no finger animation.
		/// </summary>
		None,
		/// <summary>
		/// クリック
		/// </summary>
		Click,
		/// <summary>
		/// タップ
		/// </summary>
		Tap,
		/// <summary>
		/// 長押し
		/// </summary>
		LongTap
	}
}
