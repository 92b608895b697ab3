/*
 * Plays the adviser mini-game intro and result animations on Spine SkeletonGraphic components.
 * After the given delay the hole plays "zoom" once and its frame appears, then the adviser plays
 * "start" or "result". Each step waits for the previous track to finish, and the result version
 * also loops "heart" before complete runs.
 */
using System;
using System.Collections;
using UnityEngine;
using Spine.Unity;

namespace Mivorio
{
    public class IfMiniGameAdviser : MonoBehaviour
    {
        private SkeletonGraphic _hole;
        private SkeletonGraphic _adviser;
        private SkeletonGraphic _heart;
        private Transform _holeFrame;

        /// <summary>
        /// The frame is hidden here and is shown only after the zoom has finished.
        /// </summary>
        private void Awake()
        {
            _hole = transform.GetComponent<SkeletonGraphic>();
            _heart = transform.FindChildDeep("Heart").GetComponent<SkeletonGraphic>();
            _adviser = transform.FindChildDeep("Adviser").GetComponent<SkeletonGraphic>();
            _holeFrame = transform.FindChildDeep("Frame");
            _holeFrame.gameObject.SetActive(false);
        }

        public void PlayStartAnimation(float delay, Action complete)
        {
            StartCoroutine(StartAnimation(delay, "start", false, complete));
        }

        public void PlayResultAnimation(float delay, Action complete)
        {
            StartCoroutine(StartAnimation(delay, "result", true, complete));
        }

        /// <summary>
        /// Each skeleton is reset to its setup pose and its tracks are cleared before it animates,
        /// so a replay starts from the first frame and not from the last pose. Each wait uses the
        /// entry just set on track 0. The heart loops, so complete is called right after the heart
        /// starts, not when it ends.
        /// </summary>
        IEnumerator StartAnimation(float delay, string animationName, bool isShowHeart, Action complete)
        {
            yield return new WaitForSeconds(delay);

            // hole zoom animation
            _hole.Skeleton.SetToSetupPose();
            _hole.AnimationState.ClearTracks();
            _hole.AnimationState.SetAnimation(0, "zoom", false);
            yield return new WaitForSpineAnimationComplete(_hole.AnimationState.Tracks.Items[0]);
            _holeFrame.gameObject.SetActive(true);

            // adviser animation
            _adviser.Skeleton.SetToSetupPose();
            _adviser.AnimationState.ClearTracks();
            _adviser.AnimationState.SetAnimation(0, animationName, false);
            yield return new WaitForSpineAnimationComplete(_adviser.AnimationState.Tracks.Items[0]);

            // heart animation
            if (isShowHeart)
            {
                _heart.Skeleton.SetToSetupPose();
                _heart.AnimationState.ClearTracks();
                _heart.AnimationState.SetAnimation(0, "heart", true);
            }

            // completed
            if (complete != null)
            {
                complete();
            }
        }
    }
}
