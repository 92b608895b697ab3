/*
 * Five kinds of attachment, numbered from zero in declared order.
 */
namespace Spine
{
	public enum AttachmentType
	{
		Region,
		Boundingbox,
		Mesh,
		Linkedmesh,
		Path
	}
}
