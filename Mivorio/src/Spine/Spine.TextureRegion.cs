/*
 * Texture wrap modes, with MirroredRepeat at zero, then ClampToEdge and Repeat.
 */
namespace Spine
{
	/// <summary>ループを再生するかしないか</summary>
	public enum TextureWrap
	{
		MirroredRepeat,
		/// <summary>ループなし</summary>
		ClampToEdge,
		/// <summary>ループあり</summary>
		Repeat
	}
}
