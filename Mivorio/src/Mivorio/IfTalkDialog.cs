/*
 * Plays a scripted conversation from a list of TownTalkData entries, one line at a time, with a
 * portrait on the left or right and a speech balloon that types its text. Awake builds one Talker
 * per PortraitType value. Types on the same side share that side's panel, so their talkers reuse
 * the same transforms. Play opens the background, then for each entry slides the portrait in,
 * opens the balloon, types the message, waits for a tap and closes the balloon. At the end it
 * collapses the background and hides. OnButtonClick and Play share the typing tween, which targets
 * this transform, and the _isNextTap flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Domain;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfTalkDialog : UiDialog
    {
        public class Param
        {
            public List<TownTalkData> TalkList { get; set; }
        }

        public class Talker
        {
            public bool IsLeft { get; set; }
            public RectTransform Rt { get; set; }
            public RectTransform BalloonRt { get; set; }
            public TextLocalizer Message { get; set; }
            public RectTransform PortraitRt { get; set; }
            public Transform Spine { get; set; }
            public TextLocalizer Name { get; set; }
        }

        private Param _param;
        private RectTransform _background;
        private Button _button;
        private RectTransform _leftRt;
        private RectTransform _rightRt;

        /// <summary>
        /// Keyed by every PortraitType value. Values whose integer is 0 or 4 map to the left panel;
        /// all others map to the right.
        /// </summary>
        private Dictionary<TownTalkData.PortraitType, Talker> _talkerList = new Dictionary<TownTalkData.PortraitType, Talker>();

        /// <summary>
        /// Escape does not close the conversation.
        /// </summary>
        public override bool IsHidableByEscapeInput { get { return false; } }

        void Awake()
        {
            _background = transform.Find("Background").GetComponent<RectTransform>();
            // Y scale starts at zero so Play can grow the background open.
            _background.localScale = new Vector3(_background.localScale.x, 0f, _background.localScale.z);

            _button = transform.Find("Button").GetComponent<Button>();
            _button.onClick.AddListener(OnButtonClick);
            // Taps are ignored until the first balloon has opened.
            _button.interactable = false;

            _leftRt = transform.Find("Left").GetComponent<RectTransform>();
            _rightRt = transform.Find("Right").GetComponent<RectTransform>();

            foreach (var portraitType in Enum.GetValues(typeof(TownTalkData.PortraitType)))
            {
                var talker = new Talker();
                talker.IsLeft = (int)portraitType == 0 || (int)portraitType == 4;

                talker.Rt = talker.IsLeft ? _leftRt : _rightRt;
                talker.BalloonRt = talker.Rt.Find("Balloon").GetComponent<RectTransform>();
                talker.Message = talker.BalloonRt.Find("MessageText").GetComponent<TextLocalizer>();
                talker.PortraitRt = talker.Rt.Find("Portrait").GetComponent<RectTransform>();
                talker.Spine = talker.PortraitRt.Find("Spine").GetComponent<RectTransform>();
                talker.Name = talker.PortraitRt.Find("NameText").GetComponent<TextLocalizer>();

                talker.Rt.gameObject.SetActive(false);
                _talkerList.Add((TownTalkData.PortraitType)portraitType, talker);
            }
        }

        public override void OnShow(object param)
        {
            _param = param as Param;

            StartCoroutine(Play());
        }

        private bool _isNextTap;
        private void OnButtonClick()
        {
            // A tap while the message is still typing kills that tween, whose OnKill fills in the
            // text, and does not advance. A tap after typing has finished sets the flag that Play
            // waits on.
            if (DOTween.IsTweening(transform))
            {
                transform.DOKill();
                return;
            }

            _isNextTap = true;
        }

        private IEnumerator Play()
        {
            yield return new WaitForSeconds(1f);

            _background.DOScaleY(1f, 0.25f);
            float balloonWidth = 0f;
            // Tracks which portrait type is loaded on each side. A repeat speaker only changes
            // animation, while a new speaker replaces the loaded prefab.
            TownTalkData.PortraitType? leftPortraitType = null;
            TownTalkData.PortraitType? rightPortraitType = null;
            // Set when the previous line kept the same speaker on screen, so this line skips the
            // slide-in.
            bool isSkipAppearance = false;

            for (int i = 0; i < _param.TalkList.Count; i++)
            {
                var talkData = _param.TalkList[i];
                var nextTalkData = i + 1 < _param.TalkList.Count ? _param.TalkList[i + 1] : null;
                // Consecutive lines from the same portrait keep it on screen instead of sliding it
                // out and back in.
                bool isSkipExit = nextTalkData != null && talkData.Portrait == nextTalkData.Portrait;

                var talker = _talkerList[talkData.Portrait];
                talker.Rt.gameObject.SetActive(true);

                if (talker.IsLeft)
                {
                    if (leftPortraitType == null)
                    {
                        leftPortraitType = talkData.Portrait;
                        LoadPortraitAndAnimation(talkData, talker.Spine);
                    }
                    else
                    {
                        if (leftPortraitType.Value != talkData.Portrait)
                        {
                            leftPortraitType = talkData.Portrait;
                            // The side's Spine holder has the previous speaker's prefab as its
                            // first child; it is destroyed before the new one is loaded.
                            Destroy(talker.Spine.GetChild(0).gameObject);
                            LoadPortraitAndAnimation(talkData, talker.Spine);
                        }
                        else
                        {
                            SetAnimation(talker.Spine.GetChild(0).gameObject, talkData.Animation);
                        }
                    }
                }
                else
                {
                    if (rightPortraitType == null)
                    {
                        rightPortraitType = talkData.Portrait;
                        LoadPortraitAndAnimation(talkData, talker.Spine);
                    }
                    else
                    {
                        if (rightPortraitType.Value != talkData.Portrait)
                        {
                            rightPortraitType = talkData.Portrait;
                            Destroy(talker.Spine.GetChild(0).gameObject);
                            LoadPortraitAndAnimation(talkData, talker.Spine);
                        }
                        else
                        {
                            SetAnimation(talker.Spine.GetChild(0).gameObject, talkData.Animation);
                        }
                    }
                }

                talker.Name.Text = talkData.Name;

                if (balloonWidth == 0f)
                {
                    // Read once, from the first balloon before it is collapsed, and used as the
                    // open width for every later line on either side.
                    balloonWidth = talker.BalloonRt.sizeDelta.x;
                }

                talker.BalloonRt.sizeDelta = new Vector2(0f, talker.BalloonRt.sizeDelta.y);
                talker.Message.Text = string.Empty;

                // Off-screen start offset: negative portrait width for the left side and positive
                // for the right, so the slide to x 0 comes in from that side's edge.
                float protraitWidth = talker.IsLeft ? -talker.PortraitRt.sizeDelta.x : talker.PortraitRt.sizeDelta.x;

                if (!isSkipAppearance)
                {
                    talker.PortraitRt.anchoredPosition = new Vector2(protraitWidth, talker.PortraitRt.anchoredPosition.y);
                    talker.PortraitRt.DOAnchorPosX(0f, 0.4f);
                    yield return new WaitWhile(() => DOTween.IsTweening(talker.PortraitRt));
                }
                else
                {
                    isSkipAppearance = false;
                }

                // The balloon grows from zero width to the captured width before any text appears.
                talker.BalloonRt.DOSizeDelta(new Vector2(balloonWidth, talker.BalloonRt.sizeDelta.y), 0.3f);
                yield return new WaitWhile(() => DOTween.IsTweening(talker.BalloonRt));

                _button.interactable = true;

                G.SoundManager.PlaySfx(talkData.Sound);

                var translateText = TextLocalizer.ReplaceNicknameTag(
                    Domain.StringBagHelper.Translate(talkData.Message));

                // Types at ten characters per second; for example, 40 characters takes 4 seconds.
                // The tween targets this transform so OnButtonClick can find and kill it.
                talker.Message.TextUi.DOText(translateText, translateText.Length / 10f)
                    .SetEase(Ease.Linear)
                    .SetTarget(transform)
                    .OnKill(() =>
                    {
                        talker.Message.Text = talkData.Message;
                    });
                // Waits until typing ends, either naturally or because a tap killed it.
                yield return new WaitWhile(() => DOTween.IsTweening(transform));

                // A separate tap is needed after typing finishes.
                yield return new WaitUntil(() => _isNextTap);

                _button.interactable = false;
                talker.Message.Text = string.Empty;

                talker.BalloonRt.DOSizeDelta(new Vector2(0f, talker.BalloonRt.sizeDelta.y), 0.3f);
                yield return new WaitWhile(() => DOTween.IsTweening(talker.BalloonRt));

                // The portrait slides back out only if the next line has a different speaker;
                // otherwise the next iteration skips its slide-in.
                if (!isSkipExit)
                {
                    talker.PortraitRt.DOAnchorPosX(protraitWidth, 0.4f);
                }
                else
                {
                    isSkipAppearance = true;
                }

                // Reset so the next line waits for a fresh tap.
                _isNextTap = false;
            }

            _background.DOScaleY(0f, 0.25f);
            yield return new WaitWhile(() => DOTween.IsTweening(_background));

            Hide(null);
        }

        private void LoadPortraitAndAnimation(TownTalkData data, Transform parent)
        {
            // The prefab path is built from the portrait type's enum name.
            var go = G.ResourceManager.Instantiate($"Prefab/Etc/{data.Portrait}", parent);
            SetAnimation(go, data.Animation);
        }

        private void SetAnimation(GameObject go, string animation)
        {
            var skeletonGraphic = go.GetComponentInChildren<SkeletonGraphic>();
            // Loops the named animation on track 0, replacing whatever was playing there.
            skeletonGraphic.AnimationState.SetAnimation(0, animation, true);
        }
    }
}
