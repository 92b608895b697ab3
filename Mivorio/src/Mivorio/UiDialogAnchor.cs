/*
 * Seven dialog anchors: center, plus left and right with top and bottom variants.
 */
using UnityEngine;
using Mivorio;

namespace Mivorio {
	public enum UiDialogAnchor {
		Center,
		Left,
		LeftTop,
		LeftBottom,
		Right,
		RightTop,
		RightBottom
	}
}
