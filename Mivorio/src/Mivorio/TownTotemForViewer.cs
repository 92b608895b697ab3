/*
 * A town object that, on Setup, sets its Spine animation to "on" and hides its canvas. It needs
 * "Spine" and "Canvas" children, which Awake looks up before Setup uses them.
 */
using UnityEngine;

namespace Mivorio
{
    public class TownTotemForViewer : TownObject
    {
        private Spine.Unity.SkeletonAnimation _animation;
        private Canvas _canvas;

        public TownTotemForViewer()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            this._animation = this.transform.Find("Spine").GetComponent<Spine.Unity.SkeletonAnimation>();
            this._canvas = this.transform.Find("Canvas").GetComponent<Canvas>();
        }

        public override void Setup()
        {
            base.Setup();

            this._animation.AnimationName = "on";
            this._canvas.gameObject.SetActive(false);
        }
    }
}
