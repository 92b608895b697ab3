/*
 * Contract for an edge, given as a settable From and To integer pair.
 */
namespace Mivorio
{
	public interface IEdge
	{
		int From
		{
			get;
			set;
		}
		int To
		{
			get;
			set;
		}
	}
}
