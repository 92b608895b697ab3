/*
 * Four blend modes with lowercase names, numbered zero to three.
 */
namespace Spine
{
	public enum BlendMode
	{
		normal,
		additive,
		multiply,
		screen
	}
}
