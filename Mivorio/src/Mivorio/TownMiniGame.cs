/*
 * Drives a town mini-game object whose Spine animation and countdown show when the mini-game can
 * be played again. Awake caches child components, and Setup must run after it: Setup shows the
 * canvas, wires the button and starts a per-frame coroutine. The coroutine adds the configured
 * period to the user's mini-game start time, passes that through S2C, and switches between "on"
 * (countdown hidden) and "off" (countdown shown). The button opens the mini-game dialog unless a
 * carnival play is running.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class TownMiniGame : TownObject
    {
        private Spine.Unity.SkeletonAnimation _animation;
        private Canvas _canvas;
        private GameObject _remainTimeGo;
        private Text _remainTimeText;
        private Button _button;

        protected override void Awake()
        {
            base.Awake();

            // Transform.Find returns null for a missing child, so a prefab without these paths
            // fails here with a NullReferenceException.
            _animation = transform.Find("Spine").GetComponent<Spine.Unity.SkeletonAnimation>();
            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
            _remainTimeGo = _canvas.transform.Find("RemainTime").gameObject;
            _remainTimeText = _remainTimeGo.transform.Find("Text").GetComponent<Text>();
            _button = _canvas.transform.Find("Button").GetComponent<Button>();
        }

        public override void Setup()
        {
            base.Setup();

            _canvas.gameObject.SetActive(true);

            _button.onClick.AddListener(OnButtonClick);
            StartCoroutine(ProcessUpdate());
        }

        private void OnButtonClick()
        {
            if (G.MainContext.IsCarnivalPlay)
                return;

            G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameDialog", UiManager.ModalOption.BlackCurtain, null);
        }

        private IEnumerator ProcessUpdate()
        {
            while (true)
            {
                var now = DateTime.UtcNow;
                var nextPlayableTime = G.MainContext.S2C(G.UserContext.GetMiniGameStartTime() + TimeSpan.FromMinutes(Domain.GameConst.Data.MiniGamePeriod));
                var remain = nextPlayableTime - now;

                // A negative remainder is clamped so that an exact zero and a time already past
                // both take the "on" branch.
                if (remain.Ticks < 0)
                    remain = TimeSpan.Zero;

                if (remain == TimeSpan.Zero)
                {
                    _animation.AnimationName = "on";
                    _remainTimeGo.SetActive(false);
                }
                else
                {
                    _animation.AnimationName = "off";
                    _remainTimeGo.SetActive(true);

                    _remainTimeText.text = StringHelper.ConvertTimeSpanToString(remain, true, true, true);
                }

                // Yielding null runs the loop once per frame until the object is disabled or
                // destroyed.
                yield return null;
            }
        }

        public void SetVisibleRenderObject(bool isVisible)
        {
            // Only direct children are toggled, not this GameObject itself, so the update
            // coroutine keeps running while it is hidden.
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(isVisible);
            }
        }
    }
}
