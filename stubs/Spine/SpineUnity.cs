// Stand-in for spine-unity (namespace Spine.Unity): skeleton components whose animation state advances on the Unity frame loop.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public Skeleton skeleton = new Skeleton();

        public Skeleton Skeleton => skeleton;
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state = new AnimationState();
        public float timeScale = 1;

        public AnimationState AnimationState => state;

        // The animation on track 0; setting another name plays it once.
        public string AnimationName
        {
            get
            {
                var entry = state.Tracks.Count > 0 ? state.Tracks.Items[0] : null;
                return entry?.AnimationName;
            }
            set
            {
                if (value != AnimationName)
                    state.SetAnimation(0, value, false);
            }
        }

        private void Update()
        {
            state.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MonoBehaviour
    {
        public Skeleton Skeleton { get; } = new Skeleton();

        public AnimationState AnimationState { get; } = new AnimationState();

        private void Update()
        {
            AnimationState.Update(Time.deltaTime);
        }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r;
            skeleton.G = color.g;
            skeleton.B = color.b;
            skeleton.A = color.a;
        }
    }

    // Yielded in a coroutine, it waits until the track entry completes or leaves its track.
    public class WaitForSpineAnimationComplete : CustomYieldInstruction
    {
        private bool _done;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry)
        {
            trackEntry.Complete += entry => _done = true;
            trackEntry.End += entry => _done = true;
        }

        public override bool keepWaiting => !_done;
    }
}
