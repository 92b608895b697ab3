/*
 * Four carnival states, numbered from zero in declared order.
 */
using UnityEngine;

namespace Mivorio {
	public enum CarnivalState {
		Ready,
		Play,
		End,
		Rewarded
	}
}
