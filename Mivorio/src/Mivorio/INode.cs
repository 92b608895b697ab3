/*
 * Contract for a node identified by one settable integer key.
 */
namespace Mivorio
{
	public interface INode
	{
		int Key
		{
			get;
			set;
		}
	}
}
