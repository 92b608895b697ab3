/*
 * Bit flags for which parent transforms a bone inherits.
 */
namespace Spine
{
	using System;

	[Flags]
	public enum TransformMode
	{
		Normal = 0,
		/// <summary>
		/// 1 | 2 | 6 gives 7, setting all three bits.
		/// </summary>
		OnlyTranslation = NoRotationOrReflection | NoScale | NoScaleOrReflection,
		NoRotationOrReflection = 1 << 0,
		NoScale = 1 << 1,
		NoScaleOrReflection = NoScale | (1 << 2),
	}
}
