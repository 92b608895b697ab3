/*
 * Viewer variant of the mini-game town object: it caches the same Spine and Canvas children, but
 * Setup hides the canvas, so no countdown or button appears.
 */
using UnityEngine;
using Spine.Unity;

namespace Mivorio
{
    public class TownMiniGameForViewer : TownObject
    {
        private SkeletonAnimation _animation;
        private Canvas _canvas;

        protected override void Awake()
        {
            base.Awake();

            _animation = transform.Find("Spine").GetComponent<SkeletonAnimation>();
            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
        }

        public override void Setup()
        {
            base.Setup();

            _canvas.gameObject.SetActive(false);
        }
    }
}
