/*
 * Kinds of waypoint link, of which only Normal is defined.
 */
namespace Mivorio {
	public enum WayPointLinkType {
		Normal,
	}
}
