namespace Spine
{
	using System;

	/// <summary>テクスチャローダ</summary>
	public interface TextureLoader
	{
		/// <summary>テクスチャローダ：load</summary>
		void Load(AtlasPage page, String path);
		/// <summary>テクスチャローダ：unload</summary>
		void Unload(Object texture);
	}
}
