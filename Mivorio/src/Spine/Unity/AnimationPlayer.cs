/*
 * Interfaces for Spine components in Unity: skeleton data and skeleton access, animation state
 * access, and three bone-update events with LateUpdate.
 */
using UnityEngine;

namespace Spine.Unity {
	/// <summary>
	/// Handler for the three bone-update events, given the animated component.
	/// </summary>
	public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

	public interface ISkeletonComponent {
		SkeletonDataAsset SkeletonDataAsset {
			get;
		}

		Spine.Skeleton Skeleton {
			get;
		}
	}

	public interface ISkeletonAnimation {

		event Spine.Unity.UpdateBonesDelegate UpdateLocal;
		event Spine.Unity.UpdateBonesDelegate UpdateWorld;
		event Spine.Unity.UpdateBonesDelegate UpdateComplete;

		void LateUpdate();

		Spine.Skeleton Skeleton {
			get;
		}
	}

	public interface IAnimationStateComponent {
		Spine.AnimationState AnimationState { get; }
	}
}
