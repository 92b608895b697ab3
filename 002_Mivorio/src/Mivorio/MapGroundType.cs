using UnityEngine;
using Mivorio;
using Bcl.Json;

namespace Mivorio {
	/// <summary>
	/// Horizontal is 0, so an unset ground type defaults to it.
	/// </summary>
	public enum MapGroundType {
		Horizontal,
		Vertical,
		Square,
	}
}
