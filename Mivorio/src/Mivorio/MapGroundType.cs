/*
 * Three map ground layouts: horizontal, vertical or square, numbered from zero.
 */
using UnityEngine;
using Mivorio;

namespace Mivorio {
	public enum MapGroundType {
		Horizontal,
		Vertical,
		Square,
	}
}
