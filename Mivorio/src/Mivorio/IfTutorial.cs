/*
 * Runs the step-by-step tutorial overlay. Start loops over the tutorial step held in
 * G.UserContext.User. For each step it waits for that step's entry condition, runs the matching
 * Process coroutine and repeats until the step is Completed, then destroys the overlay. Each
 * Process coroutine combines three pieces: TalkPlay, which slides in portraits and types out
 * speech balloons from a TalkData list; a spotlight mask whose panels RefreshMask anchors around a
 * target rectangle; and a pointing finger. Process coroutines and TalkPlay stay in step through
 * the _isNextTalk and _isGoNextTalk flags, one handshake per talk entry. Once the player has done
 * the requested action, ProcessNextStepTutorial advances the step on the server.
 */
using Akka.Interfaced;
using Akka.Interfaced.SlimSocket.Client;
using DG.Tweening;
using Domain;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Mivorio
{
    /// <summary>
    /// A MonoBehaviour on the tutorial overlay object. It owns the mask panels, the talk UI and the
    /// skip button under its own transform. Its Start coroutine is the single driver, and every
    /// other coroutine here runs nested inside it or is started from it.
    /// </summary>
    public class IfTutorial : MonoBehaviour
    {
        /// <summary>
        /// Site index shared by ProcessSpecialSiteWait, which waits for this site to unlock, and
        /// ProcessSpecialSite, which spotlights the same site. Changing it moves both together.
        /// </summary>
        public const int Chapter1SpecialSiteIndex = 3;

        /// <summary>
        /// Found by GameObject name in Awake. Used to look up sites, buildings, people, the totem
        /// and the mini game whose world-space canvases the mask targets.
        /// </summary>
        TownManager _townManager;

        /// <summary>
        /// Root of the whole mask. SetMaskTarget and SetMaskFocus re-enable it; HideMask disables
        /// it, which also hides the finger because the finger is a child of the centre image panel.
        /// </summary>
        GameObject _maskGo;
        /// <summary>
        /// Eight panels anchored around the target rectangle: left, right and centre columns, with
        /// top, middle and bottom parts. The centre-middle is left out, so the target rectangle is
        /// the one area they leave uncovered.
        /// </summary>
        Transform _inputMasks;
        RectTransform _iMaskLT, _iMaskLM, _iMaskLB, _iMaskRT, _iMaskRM, _iMaskRB, _iMaskCT, _iMaskCB;
        /// <summary>
        /// Nine visible panels laid out like the input panels, plus a centre-middle piece. Margin
        /// offsets pull the outer eight away from the target, and the centre piece fills the gap
        /// they leave.
        /// </summary>
        Transform _imageMasks;
        RectTransform _mMaskLT, _mMaskLM, _mMaskLB, _mMaskRT, _mMaskRM, _mMaskRB, _mMaskCT, _mMaskCM, _mMaskCB;
        /// <summary>
        /// Every Image under the image mask root. RefreshMask fades their alpha together when the
        /// dim layer is shown or hidden.
        /// </summary>
        List<Image> _maskImageList;
        /// <summary>
        /// Camera used by RefreshMask to project the target corners into viewport space.
        /// Camera.main is used for world-space town canvases; the GUI camera is used for HUD and
        /// dialog elements.
        /// </summary>
        Camera _camera;
        /// <summary>
        /// When set, RefreshMask reads the rectangle from this RectTransform's world corners. When
        /// null, it builds the rectangle from _pos and _size, which SetMaskFocus sets.
        /// </summary>
        RectTransform _target;
        /// <summary>
        /// World-space offset added to both target corners before projection, in the orthographic
        /// branch of RefreshMask. SetMaskFocus does not reset it, so it keeps the value from the
        /// last SetMaskTarget call.
        /// </summary>
        Vector3 _targetOffset;
        /// <summary>
        /// World-space centre and half-extents of the focus rectangle when no _target is set. With
        /// _size zero the rectangle collapses to a point.
        /// </summary>
        Vector3 _pos;
        Vector2 _size;
        /// <summary>
        /// Padding in mask-canvas units. The outer image panels stop this far from the target on
        /// every side, and the centre panel grows by this much per side.
        /// </summary>
        float _marginInPixel;
        /// <summary>
        /// Whether the dim image layer should be visible. RefreshMask compares it against the
        /// layer's active state and fades only when the two differ.
        /// </summary>
        bool _isVisibleMask;
        /// <summary>
        /// The pointing finger. It is a child of the centre-middle image panel, so it lands on
        /// whatever RefreshMask centres that panel on.
        /// </summary>
        RectTransform _finger;

        /// <summary>
        /// Talk backdrop, scaled vertically from 0 to 1 when a conversation opens and back to 0
        /// when it closes.
        /// </summary>
        RectTransform _background;
        /// <summary>
        /// Full-area talk button. A click while the typewriter tween runs finishes the text; a
        /// click after that flags the next talk entry.
        /// </summary>
        Button _button;
        RectTransform _leftRt, _rightRt;
        /// <summary>
        /// Shown only during the opening nickname talk. It starts ProcessSkipTutorial.
        /// </summary>
        Button _skipButton;
        /// <summary>
        /// Set by OnButtonClick or by a successful skip. A Process coroutine clears it just before
        /// each handshake wait, so only a click made while that wait is pending counts.
        /// </summary>
        bool _isNextTalk;
        /// <summary>
        /// Handshake from a Process coroutine to TalkPlay. It is set true once the player has
        /// acknowledged the current entry, and TalkPlay clears it when it moves on. Process waits
        /// also require it to be false, so a second click cannot run ahead of TalkPlay.
        /// </summary>
        bool _isGoNextTalk;
        /// <summary>
        /// Full balloon width, read once from the first balloon shown. Each entry collapses the
        /// balloon to 0 and tweens it back to this width, so both balloons grow to the same width.
        /// </summary>
        float _balloonWidth; // Cache

        /// <summary>
        /// The running TalkPlay coroutine. TalkPlay sets it to null on its last line, and Process
        /// coroutines wait on that null to know the conversation has fully closed.
        /// </summary>
        Coroutine _talkPlayCo;

        /// <summary>
        /// Data ids passed to the blueprint and adviser dialogs to find specific list items.
        /// Nothing else in this class depends on their values.
        /// </summary>
        const int _tomatoBuildingDataId = 130101001;
        const int _raccooningAdviserDataId = 140201001;

        // MonoBehaviour override methods

        void Awake()
        {
            // Scene lookups by name and hierarchy path. A missing child or component throws here,
            // so renaming objects in the prefab or scene requires matching changes in these
            // strings.
            _townManager = GameObject.Find("TownManager").GetComponent<TownManager>();

            _maskGo = transform.Find("Mask").gameObject;
            _inputMasks = transform.FindChildDeep("InputMasks");
            _iMaskLT = _inputMasks.FindChildDeep("IMaskLT").transform as RectTransform;
            _iMaskLM = _inputMasks.FindChildDeep("IMaskLM").transform as RectTransform;
            _iMaskLB = _inputMasks.FindChildDeep("IMaskLB").transform as RectTransform;
            _iMaskRT = _inputMasks.FindChildDeep("IMaskRT").transform as RectTransform;
            _iMaskRM = _inputMasks.FindChildDeep("IMaskRM").transform as RectTransform;
            _iMaskRB = _inputMasks.FindChildDeep("IMaskRB").transform as RectTransform;
            _iMaskCT = _inputMasks.FindChildDeep("IMaskCT").transform as RectTransform;
            _iMaskCB = _inputMasks.FindChildDeep("IMaskCB").transform as RectTransform;
            _imageMasks = transform.FindChildDeep("ImageMasks");
            _mMaskLT = _imageMasks.FindChildDeep("MMaskLT").transform as RectTransform;
            _mMaskLM = _imageMasks.FindChildDeep("MMaskLM").transform as RectTransform;
            _mMaskLB = _imageMasks.FindChildDeep("MMaskLB").transform as RectTransform;
            _mMaskRT = _imageMasks.FindChildDeep("MMaskRT").transform as RectTransform;
            _mMaskRM = _imageMasks.FindChildDeep("MMaskRM").transform as RectTransform;
            _mMaskRB = _imageMasks.FindChildDeep("MMaskRB").transform as RectTransform;
            _mMaskCT = _imageMasks.FindChildDeep("MMaskCT").transform as RectTransform;
            _mMaskCM = _imageMasks.FindChildDeep("MMaskCM").transform as RectTransform;
            _mMaskCB = _imageMasks.FindChildDeep("MMaskCB").transform as RectTransform;
            // Collected once. Images added under ImageMasks later are not faded by RefreshMask.
            _maskImageList = new List<Image>(_imageMasks.GetComponentsInChildren<Image>());

            // Parenting the finger under the centre panel means positioning that panel is enough
            // to place the finger over the target.
            _finger = _mMaskCM.Find("Finger").GetComponent<RectTransform>();

            var talkTransform = transform.Find("Talk");
            _background = talkTransform.Find("Background").GetComponent<RectTransform>();
            // Collapses the backdrop vertically so the first DOScaleY(1f) in TalkPlay opens it
            // from nothing.
            _background.localScale = new Vector3(_background.localScale.x, 0f, _background.localScale.z);
            _button = talkTransform.Find("Button").GetComponent<Button>();
            // The talk button starts hidden and non-interactable. TalkPlay shows it per
            // conversation and enables it only once a balloon has fully opened, so early clicks
            // cannot reach OnButtonClick.
            _button.onClick.AddListener(OnButtonClick);
            _button.gameObject.SetActive(false);
            _button.interactable = false;
            _leftRt = talkTransform.Find("Left").GetComponent<RectTransform>();
            _rightRt = talkTransform.Find("Right").GetComponent<RectTransform>();
            _skipButton = transform.Find("SkipButton").GetComponent<Button>();
            _skipButton.onClick.AddListener(OnSkipButtonClick);

            // Builds one Talker for the left slot and one for the right, in that order. TalkPlay
            // indexes _talkerList with 0 for IsLeft and 1 otherwise, so this order must stay.
            var talker = new Talker();
            talker.IsLeft = true;
            talker.Rt = _leftRt;
            talker.BalloonRt = talker.Rt.Find("Balloon").GetComponent<RectTransform>();
            talker.Message = talker.BalloonRt.Find("MessageText").GetComponent<Text>();
            talker.PortraitRt = talker.Rt.Find("Portrait").GetComponent<RectTransform>();
            talker.Spine = talker.PortraitRt.Find("Spine").GetComponent<RectTransform>();
            talker.Name = talker.PortraitRt.Find("NameText").GetComponent<TextLocalizer>();
            _talkerList.Add(talker);
            talker = new Talker();
            talker.IsLeft = false;
            talker.Rt = _rightRt;
            talker.BalloonRt = talker.Rt.Find("Balloon").GetComponent<RectTransform>();
            talker.Message = talker.BalloonRt.Find("MessageText").GetComponent<Text>();
            talker.PortraitRt = talker.Rt.Find("Portrait").GetComponent<RectTransform>();
            talker.Spine = talker.PortraitRt.Find("Spine").GetComponent<RectTransform>();
            talker.Name = talker.PortraitRt.Find("NameText").GetComponent<TextLocalizer>();
            _talkerList.Add(talker);
        }

        /// <summary>
        /// Runs every frame and re-orders the overlay among its siblings, since Unity UI draws
        /// later siblings on top.
        /// </summary>
        void Update()
        {
            var ifMsgBox = G.UiManager.GetAlreadyOpenDialog<IfMsgBox>();

            // While a message box is open, the overlay drops to sibling index 1 so later siblings
            // draw over it. During DemolishWait the overlay stays last, because ProcessDemolish
            // itself spotlights the message box's Yes button through the mask.
            if (ifMsgBox != null && G.UserContext.User.TutorialStep != TutorialStep.DemolishWait)
            {
                transform.SetSiblingIndex(1);
            }
            else
            {
                // Otherwise the overlay is drawn above every other child of the same parent.
                transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Main tutorial loop. Each pass reads the current step and, for most steps, first runs a
        /// Wait coroutine that polls for the step's entry condition. It then brackets the Process
        /// coroutine with SetTutorialStart(true) and SetTutorialStart(false). A step not listed in
        /// the switch falls through, and the loop simply polls again next frame.
        /// </summary>
        IEnumerator Start()
        {
            _camera = G.UiManager.GuiCamera;

            // The dim layer starts inactive with fully transparent black images. Fade tweens
            // change only alpha, so the first RefreshMask that shows the layer fades it from
            // (0,0,0,0) to (0,0,0,0.5).
            _imageMasks.gameObject.SetActive(false);
            _maskImageList.ForEach(img => { img.color = Color.clear; });

            // One frame of delay before the first step, so the GUI camera assigned above and other
            // objects have finished their own Start.
            yield return null;
            while (true)
            {
                switch (G.UserContext.User.TutorialStep)
                {
                    // The nickname step has no Wait coroutine and begins at once.
                    case TutorialStep.Nickname:
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessNickname();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.BasecampWait:
                        yield return ProcessBasecampWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessBasecamp();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.SiteWait:
                        yield return ProcessSiteWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessSite();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.BuildingWait:
                        yield return ProcessBuildingWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessBuilding();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.HarvestWait:
                        yield return ProcessHarvestWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessHarvest();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.UpgradeWait:
                        yield return ProcessUpgradeWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessUpgrade();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.EfficiencyWait:
                        yield return ProcessEfficiencyWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessEfficiency();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.AdviserWait:
                        yield return ProcessAdviserWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessAdviser();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.DemolishWait:
                        yield return ProcessDemolishWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessDemolish();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TownRelocationConditionWait:
                        yield return ProcessTownRelocationConditionWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTownRelocationCondition();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TownRelocationWait:
                        yield return ProcessTownRelocationWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTownRelocation();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.PhotoWait:
                        yield return ProcessPhotoWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessPhoto();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.AdviserCallWait:
                        yield return ProcessAdviserCallWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessAdviserCall();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TownQuestWait:
                        yield return ProcessTownQuestWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTownQuest();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TownQuestRewardWait:
                        yield return ProcessTownQuestRewardWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTownQuestReward();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    // The blueprint gacha step has no Wait coroutine either. Its entry point is
                    // whatever state the previous step left, a ticket received in
                    // ProcessTownQuestReward.
                    case TutorialStep.BlueprintGachaWait:
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessBlueprintGacha();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.AlbumWait:
                        yield return ProcessAlbumWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessAlbum();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.SpecialSiteWait:
                        yield return ProcessSpecialSiteWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessSpecialSite();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.CarnivalWait:
                        yield return ProcessCarnivalWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessCarnival();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TotemWait:
                        yield return ProcessTotemWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTotem();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TimeQuestWait:
                        yield return ProcessTimeQuestWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTimeQuest();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.MiniGameWait:
                        yield return ProcessMiniGameWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessMiniGame();
                        G.MainContext.SetTutorialStart(false);
                        break;

                    case TutorialStep.TownManagementWait:
                        yield return ProcessTownManagementWait();
                        G.MainContext.SetTutorialStart(true);
                        yield return ProcessTownManagement();
                        G.MainContext.SetTutorialStart(false);
                        break;
                }

                // A Process coroutine that returns without advancing the step, for example after a
                // server error in ProcessNextStepTutorial, does not break out here. The next pass
                // re-enters the same case and replays that step from its Wait coroutine.
                if (G.UserContext.User.TutorialStep == TutorialStep.Completed)
                    break;

                // Waiting a frame keeps a stalled step, or one missing from the switch, from
                // spinning the loop within a single frame.
                yield return null;
            }

            // Destroying the overlay also stops any coroutine still running on it, such as a
            // TalkPlay left waiting after a skip.
            Destroy(gameObject);
        }

        /// <summary>
        /// Calls action once per frame until the given number of seconds has passed. Callers pass a
        /// lambda that looks up a HUD RectTransform and re-aims the mask and finger. Because
        /// RefreshMask runs only when called, this makes the hole follow the element's current
        /// position for that window, 1.2 s at every call site here.
        /// </summary>
        IEnumerator WaitAndTrackMaskTarget(System.Action action, float seconds)
        {
            var st = Time.time;

            while (Time.time - st < seconds)
            {
                action();
                yield return null;
            }
        }

        /// <summary>
        /// Advances the tutorial on the server while a wait dialog is shown. On failure it shows a
        /// message box only for a ResultException, waits for it to close and returns with the step
        /// unchanged, which makes Start replay the step. On success it waits until the local user
        /// context reflects the returned result, so the next read of TutorialStep sees the new
        /// step.
        /// </summary>
        IEnumerator ProcessNextStepTutorial()
        {
            UiManager.ShowWaitDialog(false);
            var t = G.User.NextStepTutorial();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            // Any exception that is not a ResultException is dropped without a message. The step
            // is still left unchanged.
            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                
                if (re != null)
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();

                yield break;
            }

            yield return G.WaitForUserContextChanged(t.Result);
        }

        /// <summary>
        /// Opening talk with the skip button shown. A focus with zero size and visibility off
        /// leaves the input panels with no opening, yet shows no dim layer. The first handshake can
        /// be satisfied either by a talk click or by a successful skip, which sets _isNextTalk
        /// itself.
        /// </summary>
        IEnumerator ProcessNickname()
        {
            _skipButton.gameObject.SetActive(true);
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialNickname1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice1",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Adviser,
                    Message = "#sb(TutorialNickname2)",
                    Animation = "foot001_idle",
                    Sound = "Sound/Voice/BigVoice1",
                },
            };

            // Two entries, so two handshakes follow: one for the right-side line and one for the
            // left-side line.
            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // Start Talk
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            // Once the first line is acknowledged, skipping is no longer offered.
            _skipButton.gameObject.SetActive(false);

            // After a successful skip the step is Completed. Returning here lets Start end its
            // loop and destroy the overlay, which also stops the TalkPlay that is still running.
            if (G.UserContext.User.TutorialStep == TutorialStep.Completed)
                yield break;

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            // The server step is advanced after the second line is acknowledged and before the
            // talk UI has finished closing.
            yield return ProcessNextStepTutorial();

            // End Talk
            yield return new WaitUntil(() => _talkPlayCo == null);
        }

        /// <summary>
        /// Waits until no modal dialog is open and the game is in Town mode. Most Wait coroutines
        /// below end with this same check.
        /// </summary>
        IEnumerator ProcessBasecampWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Spotlights the starting building named by the play town's TownData. Then it asks the
        /// player to tap it until gold reaches 1000.
        /// </summary>
        IEnumerator ProcessBasecamp()
        {
            var townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            var townBasecamp = _townManager.GetTownBuilding(townData.StartBuildingDataId);
            // The spotlight targets the "Canvas" child of the building's parent, not the
            // building's own transform.
            var targetRt = townBasecamp.transform.parent.Find("Canvas").GetComponent<RectTransform>();

            // Focus position is given relative to GuiRoot because SetMaskFocus adds GuiRoot's
            // position back. The net _pos is the canvas's world position. With size zero and
            // margin 100, the dim layer leaves a 200-unit square around that point, while the
            // input panels leave no opening during the talk.
            SetMaskFocus(Camera.main, targetRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBasecamp1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice2",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBasecamp2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice3",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // One handshake per talk entry, two here. Both lines are acknowledged before the talk
            // closes.
            for (var i = 0; i < talkList.Count; ++i)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            // The mask is not re-aimed until TalkPlay has closed, so the balloons are gone before
            // the tap hint appears.
            yield return new WaitUntil(() => _talkPlayCo == null);

            // Switches from the point focus to the canvas's real rectangle with a 10-unit margin.
            // This opens the input hole over the building and places the tapping finger there.
            SetMaskTargetMain(targetRt, Vector3.zero, 10f, true);
            SetFinger(FingerTweenType.Tap);
            // Completion is judged only by the gold total, however the player reaches it.
            yield return new WaitUntil(() => G.UserContext.User.Gold >= 1000);
            yield return ProcessNextStepTutorial();
            HideFinger();
        }

        IEnumerator ProcessSiteWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Same spotlight, talk and tap pattern as ProcessBasecamp, aimed at site 1's canvas. The
        /// step advances once site 1 is unlocked.
        /// </summary>
        IEnumerator ProcessSite()
        {
            var firstSite = _townManager.GetTownSite(1);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskFocus(Camera.main, firstSiteRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSite1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice4",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            SetMaskTargetMain(firstSiteRt, Vector3.zero, 10f, true);
            SetFinger(FingerTweenType.Tap);
            yield return new WaitUntil(() => G.UserContext.IsUnlockedSite(1));
            yield return ProcessNextStepTutorial();
            HideFinger();
        }

        IEnumerator ProcessBuildingWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Walks the player through building on site 1: tap the site, then inside the blueprint
        /// dialog flip one item and press its construct button. The three lines of the second talk
        /// are spread across those actions by separate handshakes.
        /// </summary>
        IEnumerator ProcessBuilding()
        {
            var firstSite = _townManager.GetTownSite(1);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskFocus(Camera.main, firstSiteRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBuilding1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice5",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            SetMaskTargetMain(firstSiteRt, Vector3.zero, 10f, true);
            SetFinger(FingerTweenType.Tap);

            // Waits for the blueprint dialog that the site tap opens. The spotlight then switches
            // to the GUI camera for dialog elements.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>() != null);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBuilding2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice6",
                },
                new TalkData()
                {
                    IsLeft = false, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBuilding3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice7",
                },
                new TalkData()
                {
                    IsLeft = false, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBuilding4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice8",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // First handshake: the first dialog line is acknowledged, the talk moves to the second
            // line and the mask moves to that item's flip button.
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            var blueprintDialog = G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>();
            // Looks up one specific item in the open dialog by data id. Its FlipButton and
            // Construct/ConstructButton children are then targeted in turn.
            var tomatoItemRt = blueprintDialog.GetBlueprintItemRt(_tomatoBuildingDataId);
            var flipButtonRt = tomatoItemRt.Find("FlipButton").GetComponent<RectTransform>();

            SetMaskTargetGui(flipButtonRt, Vector3.zero, 30f, true);
            SetFinger(FingerTweenType.Tap, Vector3.down * 30f);

            // Second handshake. The flip-button hint stays up until the second line is
            // acknowledged, whether or not the card was flipped.
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            // Third handshake, with a blank focus shown meanwhile. After it the construct button
            // is targeted and the talk can close.
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            var constructButtonRt = tomatoItemRt.Find("Construct/ConstructButton").GetComponent<RectTransform>();
            SetMaskTargetGui(constructButtonRt, Vector3.zero, 20f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 40f, true);
            // A building entry under key 1 is treated as proof that construction succeeded.
            yield return new WaitUntil(() => G.UserContext.PlayBuildings.ContainsKey(1));

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            yield return ProcessNextStepTutorial();

            yield return new WaitUntil(() => _talkPlayCo == null);
            // Extra 2 s after the talk closes before Start moves to the harvest step's Wait.
            yield return new WaitForSeconds(2f);
        }

        IEnumerator ProcessHarvestWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// One line, then the mask is aimed at site 1 with a tap hint while that line may still be
        /// on screen. The step advances after the building on key 1 has been harvested at least
        /// once.
        /// </summary>
        IEnumerator ProcessHarvest()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialHarvest1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice9",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;


            var firstSite = _townManager.GetTownSite(1);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            // Set after the single handshake, while TalkPlay is still closing. The tap target is
            // therefore visible before _talkPlayCo becomes null.
            SetMaskTargetMain(firstSiteRt, Vector3.zero, 10f, true);
            SetFinger(FingerTweenType.Tap);

            yield return new WaitUntil(() => _talkPlayCo == null);
            // Indexes PlayBuildings[1] directly, which relies on the building from ProcessBuilding
            // still existing.
            yield return new WaitUntil(() => G.UserContext.PlayBuildings[1].HarvestCount >= 1);
            yield return ProcessNextStepTutorial();
            HideFinger();
        }

        IEnumerator ProcessUpgradeWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Upgrade walkthrough. The player enters upgrade mode from the HUD, taps site 1 until
        /// level 10, switches the upgrade unit with the toggle, taps to level 25, and finally
        /// leaves upgrade mode through the same HUD button.
        /// </summary>
        IEnumerator ProcessUpgrade()
        {
            var firstSite = _townManager.GetTownSite(1);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskFocus(Camera.main, firstSiteRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialUpgrade1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice10",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialUpgrade2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice11",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // First of two handshakes for this list. After it the HUD upgrade button is spotlit
            // while the second line is shown.
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            // HUD paths such as Menu/UpgradeButton are resolved under GuiHudRoot, so the mask uses
            // SetMaskTargetGui and the GUI camera.
            var upgradeButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/UpgradeButton").GetComponent<RectTransform>();

            SetMaskTargetGui(upgradeButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 80f, true);

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);
            // Continues only once the game UI has entered BuildingUpgrade mode.
            yield return new WaitUntil(() => G.MainContext.GameUIMode == GameUIMode.BuildingUpgrade);

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialUpgrade3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice12",
                }, 
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // A new talk is started and the spotlight is set back to a 100-unit point focus on the
            // site while the line plays.
            SetMaskFocus(Camera.main, firstSiteRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            SetMaskTargetMain(firstSiteRt, Vector3.zero, 30f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);
            // The player repeatedly taps the site until the building reaches level 10. The check
            // is on the level itself, not on a tap count.
            yield return new WaitUntil(() => G.UserContext.PlayBuildings[1].Level >= 10);

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialUpgrade4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice13",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialUpgrade5)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice14",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // Two lines are acknowledged while the upgrade-unit toggle on the HUD is spotlit.
            var upgradeToggleButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/UpgradeToggleButton").GetComponent<RectTransform>();

            SetMaskTargetGui(upgradeToggleButtonRt, Vector3.zero, 30f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 60f, true);

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);
            // Continues only after the upgrade unit has been switched to Count.
            yield return new WaitUntil(() => (G.MainContext.BuildingUpgradeUnit == BuildingUpgradeUnitType.Count));

            SetMaskTargetMain(firstSiteRt, Vector3.zero, 30f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);
            // Second tapping phase up to level 25. The server step is advanced before the player
            // is sent back to leave upgrade mode.
            yield return new WaitUntil(() => G.UserContext.PlayBuildings[1].Level >= 25);
            yield return ProcessNextStepTutorial();

            var ugradeButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/UpgradeButton").GetComponent<RectTransform>();

            SetMaskTargetGui(ugradeButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 80f, true);

            // The finger is removed once the game is back in Town mode. The mask stays as it is
            // until the next step sets it.
            yield return new WaitUntil(() => G.MainContext.GameUIMode == GameUIMode.Town);
            HideFinger();
        }

        IEnumerator ProcessEfficiencyWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Guides the player through the config dialog to turn information display off. It then
        /// sets G.IsShowInformation to false itself, saves the config and raises
        /// GeShowEfficiencyChanged before advancing, so the setting ends off whatever the player
        /// toggled.
        /// </summary>
        IEnumerator ProcessEfficiency()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialEfficiency1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice15",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialEfficiency2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice16",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            // The first list has two entries. This handshake covers the first line; the second is
            // acknowledged only after the config dialog has been opened, changed and closed.
            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;


            // Open
            var configButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/ConfigButton").GetComponent<RectTransform>();

            SetMaskTargetGui(configButtonRt, Vector3.zero, 30f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            // Waits for the dialog, then half a second more before looking up its children.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfConfigDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            var configDialog = G.UiManager.GetAlreadyOpenDialog<IfConfigDialog>();
            var gameItemRt = configDialog.transform.Find("GameButton").GetComponent<RectTransform>();

            SetMaskTargetGui(gameItemRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            // Waits until the dialog's Content/Game panel is active, taken as the game tab being
            // shown.
            yield return new WaitUntil(() => configDialog.transform.Find("Content/Game").gameObject.activeSelf == true);

            // Change
            var informationButtonRt = configDialog.transform.Find("Content/Game/InformationButton").GetComponent<RectTransform>();

            SetMaskTargetGui(informationButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);
            // Moves on only once the flag reads false, so a tap that leaves it true keeps the hint
            // on the information button.
            yield return new WaitUntil(() => G.IsShowInformation == false);

            // Close
            var closeButtonRt = configDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

            SetMaskTargetGui(closeButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfConfigDialog>() == null);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);
            // 2 s pause between the end of the first talk and the follow-up line.
            yield return new WaitForSeconds(2f);

            // Restart
            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialEfficiency3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice17",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            // Written again here so the saved config and the event agree with the state this step
            // expects.
            G.IsShowInformation = false;
            G.SaveConfig();
            G.GameEventSystem.TriggerEvent(new GeShowEfficiencyChanged());
            yield return ProcessNextStepTutorial();

            yield return new WaitUntil(() => _talkPlayCo == null);
        }

        IEnumerator ProcessAdviserWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Adviser walkthrough: open the adviser dialog from the HUD, flip one specific adviser
        /// card, then assign it. The step advances once at least one adviser is assigned, and the
        /// player is then led to close the dialog.
        /// </summary>
        IEnumerator ProcessAdviser()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false, 
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviser1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice18",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var adviserButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/AdviserButton").GetComponent<RectTransform>();

            SetMaskTargetGui(adviserButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 60f, true);

            // Half a second after the dialog appears, the item lookup runs, so the list item can
            // be found inside the dialog.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviser2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice19",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            var adviserDialog = G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>();
            // The same card is reused for the Assign/AssignButton target after the following talk.
            var raccooningItemRt = adviserDialog.GetAdviserItemRt(_raccooningAdviserDataId);
            var flipButtonRt = raccooningItemRt.Find("FlipButton").GetComponent<RectTransform>();

            SetMaskTargetGui(flipButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Tap, Vector3.down * 30f);

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;
            
            // 3 s of flip-hint time after the line is acknowledged, before waiting for the talk to
            // close.
            yield return new WaitForSeconds(3f);
            yield return new WaitUntil(() => _talkPlayCo == null);

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviser3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice20",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviser4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice21",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviser5)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice1",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);

            var assignButtonRt = raccooningItemRt.Find("Assign/AssignButton").GetComponent<RectTransform>();
            SetMaskTargetGui(assignButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            // Any assigned adviser satisfies this, not necessarily the card that was pointed at.
            yield return new WaitUntil(() => G.UserContext.AssignedAdvisers.Count > 0);
            yield return ProcessNextStepTutorial();

            // After advancing, the dialog's close button is spotlit. The coroutine ends only when
            // the dialog is gone.
            var closeButtonRt = adviserDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

            SetMaskTargetGui(closeButtonRt, Vector3.zero, 20f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>() == null);
            HideFinger();
        }

        IEnumerator ProcessDemolishWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Demolition walkthrough on site 1. The player must long-tap the site to open the
        /// demolition confirm mode, press the confirm control placed above the site, and answer yes
        /// in the message box. It finishes when building 1 no longer exists.
        /// </summary>
        IEnumerator ProcessDemolish()
        {
            var firstSite = _townManager.GetTownSite(1);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskFocus(Camera.main, firstSiteRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialDemolish1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice2",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialDemolish2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice3",
                },
            };

            // Retry loop: play the two lines, then give the long-tap hint about 3 s to work. If
            // the confirm mode was not reached, the talk replays and the hint is shown again.
            while (true)
            {
                _talkPlayCo = StartCoroutine(TalkPlay(talkList));

                for (var index = 0; index < talkList.Count; ++index)
                {
                    _isNextTalk = false;
                    yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                    _isGoNextTalk = true;
                }
                yield return new WaitUntil(() => _talkPlayCo == null);

                SetMaskTargetMain(firstSiteRt, Vector3.zero, 10f, true);
                SetFinger(FingerTweenType.LongTap);
                // 30 checks at 0.1 s apart give roughly 3 s. Reaching the mode ends the polling
                // early.
                var checkCount = 30;
                while (checkCount > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                    checkCount--;
                    if (G.MainContext.GameUIMode == GameUIMode.TownDemolishmentConfirm)
                        break;
                }
                // Checked again after the polling, because the inner break alone does not leave
                // the outer loop.
                if (G.MainContext.GameUIMode == GameUIMode.TownDemolishmentConfirm)
                    break;
            }

            // Margin 1 with the dim layer on. The visible panels close almost fully around a
            // single point while the next line plays.
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 1f, true);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialDemolish3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice4",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            // The offset is added in world units before projection. The spotlight and its click
            // hint therefore sit 50 units above the site canvas rectangle.
            SetMaskTargetMain(firstSiteRt, Vector3.up * 50f, 10f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 80f, true);

            // Once the message box opens, a blank focus blocks input for the half second before
            // the Yes button is located. Update keeps the overlay on top during this step.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfMsgBox>() != null);
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            yield return new WaitForSeconds(0.5f);

            var ifMsgBox = G.UiManager.GetAlreadyOpenDialog<IfMsgBox>();
            var yesButtonRt = ifMsgBox.transform.Find("Question/YesButton").GetComponent<RectTransform>();
            SetMaskTargetGui(yesButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            // Success is judged by building 1 disappearing from PlayBuildings.
            yield return new WaitUntil(() => !G.UserContext.PlayBuildings.ContainsKey(1));
            yield return ProcessNextStepTutorial();

            HideFinger();
        }

        IEnumerator ProcessTownRelocationConditionWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Points at the HUD chapter button for 1.2 s with a wide 200-unit margin, then plays two
        /// lines. The step is advanced before the talk closes, and the mask is hidden at the end.
        /// </summary>
        IEnumerator ProcessTownRelocationCondition()
        {
            // Tracking for 1.2 s before the talk starts. The mask and finger then stay where the
            // last frame put them while the talk plays.
            yield return WaitAndTrackMaskTarget(() =>
            {
                var chapterRt = G.UiManager.GuiHudRoot.transform.Find("Chapter/Button").GetComponent<RectTransform>();

                SetMaskTargetGui(chapterRt, Vector3.zero, 200f, true);
                SetFinger(FingerTweenType.Tap);
            }, 1.2f);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownRelocationCondition1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice5",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownRelocationCondition2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice6",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }
            yield return ProcessNextStepTutorial();

            yield return new WaitUntil(() => _talkPlayCo == null);
            // HideMask deactivates the whole mask root, which also removes the dim layer and input
            // panels until the next SetMask call re-enables them.
            HideMask();
            HideFinger();
        }

        /// <summary>
        /// The relocation step waits for chapter progress of at least 100, then for Town mode with
        /// no modal open.
        /// </summary>
        IEnumerator ProcessTownRelocationWait()
        {
            yield return new WaitUntil(() => G.UserContext.GetChapterProgress() >= 100);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Shared by ProcessTownRelocation and ProcessPhotoWait. It points at the chapter button,
        /// waits for the ChapterMission panel to reach full height, then points at its
        /// RelocationButton.
        /// </summary>
        IEnumerator ProcessTownRelocationInternal()
        {
            yield return WaitAndTrackMaskTarget(() =>
            {
                var chapterRt = G.UiManager.GuiHudRoot.transform.Find("Chapter/Button").GetComponent<RectTransform>();

                SetMaskTargetGui(chapterRt, Vector3.zero, 200f, true);
                SetFinger(FingerTweenType.Tap);
            }, 1.2f);

            // 0.99 rather than 1 lets the wait end on a scale a tween leaves just short of 1.
            yield return new WaitUntil(() => G.UiManager.GuiHudRoot.transform.Find("Chapter/ChapterMission").localScale.y >= 0.99f);

            var relocationButtonRt = G.UiManager.GuiHudRoot.transform.Find("Chapter/ChapterMission/RelocationButton").GetComponent<RectTransform>();
            SetMaskTargetGui(relocationButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);
        }

        /// <summary>
        /// Leads to the relocation button and waits for the photographer dialog it opens. The step
        /// then advances to PhotoWait with that dialog still on screen.
        /// </summary>
        IEnumerator ProcessTownRelocation()
        {
            yield return ProcessTownRelocationInternal();

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfPhotographerDialog>() != null);
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            yield return ProcessNextStepTutorial();
        }
        
        /// <summary>
        /// Re-runs the relocation guidance only when the photo state is Stop and no photographer
        /// dialog is open. Entering PhotoWait from ProcessTownRelocation skips it, because the
        /// dialog is already open; resuming this step later with no dialog shows the guidance
        /// again.
        /// </summary>
        IEnumerator ProcessPhotoWait()
        {
            if (G.UserContext.PlayTown.PhotoState == TownPhotoState.Stop && 
                G.UiManager.GetAlreadyOpenDialog<IfPhotographerDialog>() == null)
            {
                yield return ProcessTownRelocationInternal();

                yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfPhotographerDialog>() != null);
                SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
                HideFinger();
            }
        }
        
        /// <summary>
        /// If the photo state is still Stop, one line plays and the dialog's Question/OkButton is
        /// spotlit until the dialog closes. In every case the coroutine then waits for the photo
        /// shoot dialog to open and close before advancing.
        /// </summary>
        IEnumerator ProcessPhoto()
        {
            if (G.UserContext.PlayTown.PhotoState == TownPhotoState.Stop)
            {
                SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
                HideFinger();

                var talkList = new List<TalkData>
                {
                    new TalkData()
                    {
                        IsLeft = false,
                        Portrait = TownTalkData.PortraitType.Ma,
                        Message = "#sb(TutorialPhoto1)",
                        Animation = "talk",
                        Sound = "Sound/Voice/PeopleVoice7",
                    },
                };

                _talkPlayCo = StartCoroutine(TalkPlay(talkList));

                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;

                yield return new WaitUntil(() => _talkPlayCo == null);

                var photographerDialog = G.UiManager.GetAlreadyOpenDialog<IfPhotographerDialog>();
                var adsButtonRt = photographerDialog.transform.Find("Question/OkButton").GetComponent<RectTransform>();

                SetMaskTargetGui(adsButtonRt, Vector3.zero, 60f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 20f);

                yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfPhotographerDialog>() == null);
            }

            // The mask is hidden for the whole photo shoot dialog so it does not cover that
            // screen.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfPhotoShootDialog>() != null);

            HideMask();
            HideFinger();

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfPhotoShootDialog>() == null);

            yield return ProcessNextStepTutorial();
        }

        /// <summary>
        /// Needs chapter 1 with bit 0 of the play town's TownFlag set, then Town mode with no modal
        /// open.
        /// </summary>
        IEnumerator ProcessAdviserCallWait()
        {
            yield return new WaitUntil(() => G.UserContext.User.Chapter == 1);
            yield return new WaitUntil(() => (G.UserContext.PlayTown.TownFlag & 1) != 0);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Second adviser walkthrough. If the user has points it guides them through the gacha
        /// until points reach 0. It then finds an adviser other than the one from ProcessAdviser
        /// and guides the player to assign it, advancing once more than one adviser is assigned.
        /// </summary>
        IEnumerator ProcessAdviserCall()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 1f, true);

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAdviserCall1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice8",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var adviserButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/AdviserButton").GetComponent<RectTransform>();

            SetMaskTargetGui(adviserButtonRt, Vector3.zero, 50f, true);
            SetFinger(FingerTweenType.Click, Vector3.up * 60f, true);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            var adviserDialog = G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>();
            var gachaButtonRt = adviserDialog.GetGachaButtonRt();

            // Captured once before the gacha. Both branches below test this snapshot, not the live
            // value.
            var point = G.UserContext.User.Point;

            if (point > 0)
            {
                SetMaskTargetGui(gachaButtonRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 20f);
                // Continues once the live point total reaches 0, then waits out the gacha result
                // dialog with half-second pauses on both sides.
                yield return new WaitUntil(() => G.UserContext.User.Point == 0);

                SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 1f, true);
                HideFinger();

                yield return new WaitForSeconds(0.5f);
                yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAdviserGachaDialog>() == null);
                yield return new WaitForSeconds(0.5f);
            }

            // Takes the first AdviserStats key that differs from the adviser used in
            // ProcessAdviser, in the dictionary's enumeration order. If there is no such key, the
            // id stays 0.
            int newAdviserDataId = 0;
            foreach(int dataId in G.UserContext.AdviserStats.Keys)
            {
                if (dataId != _raccooningAdviserDataId)
                {
                    newAdviserDataId = dataId;
                    break;
                }
            }

            // With no points at the start, no gacha result exists. GeAdviserAddedOrModified is
            // raised for the chosen id, and the code pauses a second before looking up its list
            // item.
            if (point == 0)
            {
                SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 1f, true);
                HideFinger();
                G.GameEventSystem.TriggerEvent(new GeAdviserAddedOrModified() { DataId = newAdviserDataId });
                yield return new WaitForSeconds(1f);
            }

            // Re-resolves the item each frame for 1.2 s, since its position in the dialog list can
            // change after the gacha or the event.
            yield return WaitAndTrackMaskTarget(() =>
            {
                var raccooningItemRt = adviserDialog.GetAdviserItemRt(newAdviserDataId);
                var assignButtonRt = raccooningItemRt.Find("Assign/AssignButton").GetComponent<RectTransform>();

                SetMaskTargetGui(assignButtonRt, Vector3.zero, 40f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 20f);
            }, 1.2f);

            // More than one assigned adviser: the one from ProcessAdviser plus this one.
            yield return new WaitUntil(() => G.UserContext.AssignedAdvisers.Count > 1);
            yield return ProcessNextStepTutorial();

            var closeButtonRt = adviserDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

            SetMaskTargetGui(closeButtonRt, Vector3.zero, 20f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAdviserDialog>() == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Besides the usual Town check, waits until the town leader's Canvas has at least two
        /// children.
        /// </summary>
        IEnumerator ProcessTownQuestWait()
        {
            var townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            var townLeader = _townManager.GetTownPeople(townData.TownLeaderDataId);
            var townLeaderCanvas = townLeader.transform.Find("Canvas");

            // The leader object and its canvas are looked up once before waiting, so the count is
            // taken from that same instance.
            yield return new WaitUntil(() => townLeaderCanvas.childCount >= 2);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }
        
        /// <summary>
        /// Points the player at the town leader until the town quest dialog opens. It then presses
        /// the dialog's Content/Button, advances once the quest is InReward, and ends after the
        /// dialog is closed.
        /// </summary>
        IEnumerator ProcessTownQuest()
        {
            var townData = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            var townLeader = _townManager.GetTownPeople(townData.TownLeaderDataId);
            var townLeaderCanvas = townLeader.transform.Find("Canvas");

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownQuest1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice9",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var townLeaderCanvasRt = townLeaderCanvas.GetComponent<RectTransform>();

            // Re-aims every 0.5 s because RefreshMask does not run per frame and the leader's
            // canvas may move in the world. The loop exits on the first check that finds the quest
            // dialog open.
            while (true)
            {
                SetMaskTargetMain(townLeaderCanvasRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Tap, Vector3.down * 50f);
                yield return new WaitForSeconds(0.5f);

                if (G.UiManager.GetAlreadyOpenDialog<IfTownQuestDialog>() != null)
                {
                    break;
                }
            }

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownQuest2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice10",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownQuest3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice11",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }
            yield return new WaitUntil(() => _talkPlayCo == null);

            var townQuestDialog = G.UiManager.GetAlreadyOpenDialog<IfTownQuestDialog>();
            var buttonRt = townQuestDialog.transform.Find("Content/Button").GetComponent<RectTransform>();

            SetMaskTargetGui(buttonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            // Advancement waits on the quest state reported in the user context, not on the button
            // press itself.
            yield return new WaitUntil(() => G.UserContext.TownQuest.State == QuestState.InReward);
            yield return ProcessNextStepTutorial();

            var closeButtonRt = townQuestDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

            SetMaskTargetGui(closeButtonRt, Vector3.zero, 20f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTownQuestDialog>() == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Waits for at least one basic ticket before the reward talk.
        /// </summary>
        IEnumerator ProcessTownQuestRewardWait()
        {
            yield return new WaitUntil(() => G.UserContext.User.BasicTicket > 0);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Single line. The server step is advanced right after it is acknowledged, while the talk
        /// UI is still closing.
        /// </summary>
        IEnumerator ProcessTownQuestReward()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownQuestReward1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice12",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return ProcessNextStepTutorial();
            yield return new WaitUntil(() => _talkPlayCo == null);
        }
        
        /// <summary>
        /// Spends the basic ticket: open the blueprint dialog from the HUD, press the gacha's
        /// BasicButton, wait for the gacha result to close, advance, then explain and lead the
        /// player to close the blueprint dialog.
        /// </summary>
        IEnumerator ProcessBlueprintGacha()
        {
            // 1.2 s of per-frame tracking of the HUD blueprint button, then the mask stays where
            // it was last set.
            yield return WaitAndTrackMaskTarget(() =>
            {
                var blueprintButtonRt = G.UiManager.GuiHudRoot.transform.Find("Menu/BlueprintButton").GetComponent<RectTransform>();

                SetMaskTargetGui(blueprintButtonRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Click, Vector3.up * 60f, true);
            }, 1.2f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            var blueprintDialog = G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>();
            var basicButtonRt = blueprintDialog.transform.Find("BlueprintList/Viewport/Content/Gacha/BasicButton").GetComponent<RectTransform>();

            SetMaskTargetGui(basicButtonRt, Vector3.zero, 100f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);
            
            // A ticket count of 0 is taken as the gacha having been used. A further half second
            // lets the result dialog open before checking that it has closed.
            yield return new WaitUntil(() => G.UserContext.User.BasicTicket == 0);
            yield return new WaitForSeconds(0.5f);

            // Returns at once if the gacha dialog has not opened yet, so the 0.5 s pause before it
            // matters.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfBlueprintGachaDialog>() == null);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 1f, true);
            HideFinger();

            yield return ProcessNextStepTutorial();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBlueprintGacha1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice13",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBlueprintGacha2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice14",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialBlueprintGacha3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice15",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);

            // The dialog is looked up again because it may have closed during the talk. In that
            // case the close hint is skipped and the wait below ends immediately.
            blueprintDialog = G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>();
            if (blueprintDialog != null)
            {
                var closeButtonRt = blueprintDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

                SetMaskTargetGui(closeButtonRt, Vector3.zero, 20f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 50f);
            }

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>() == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Waits for Town mode with no modal open.
        /// </summary>
        IEnumerator ProcessAlbumWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Opens the HUD sub-menu if needed, leads to its AlbumButton, and explains the album once
        /// it is open. The step advances before the player closes the dialog, and the coroutine
        /// still waits for that close.
        /// </summary>
        IEnumerator ProcessAlbum()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAlbum1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice16",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var subMenuRt = G.UiManager.GuiHudRoot.transform.Find("Menu/SubMenu").GetComponent<RectTransform>();

            // A negative anchored x is taken as the sub-menu being closed. The open button is
            // spotlit until x reaches 0 or more.
            if (subMenuRt.anchoredPosition.x < 0f)
            {
                var openButtonRt = subMenuRt.Find("OpenButton").GetComponent<RectTransform>();

                SetMaskTargetGui(openButtonRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 50f);
                yield return new WaitUntil(() => subMenuRt.anchoredPosition.x >= 0f);
            }

            var albumButtonRt = subMenuRt.Find("Menu/AlbumButton").GetComponent<RectTransform>();

            SetMaskTargetGui(albumButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);

            // Half a second after the album dialog appears before the mask switches to a blank
            // focus.
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAlbumDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialAlbum2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice17",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return ProcessNextStepTutorial();
            yield return new WaitUntil(() => _talkPlayCo == null);

            HideMask();
            HideFinger();

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfAlbumDialog>() == null);
        }

        /// <summary>
        /// Waits for the site at Chapter1SpecialSiteIndex to be unlocked, then for Town mode with
        /// no modal open.
        /// </summary>
        IEnumerator ProcessSpecialSiteWait()
        {
            yield return new WaitUntil(() => G.UserContext.IsUnlockedSite(Chapter1SpecialSiteIndex));
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Spotlights the special site until the blueprint dialog opens. It then highlights every
        /// blueprint item's group icon for a second each, with construction disabled meanwhile,
        /// then plays three more lines and advances.
        /// </summary>
        IEnumerator ProcessSpecialSite()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSpecialSite1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice18",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSpecialSite2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice19",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);

            var firstSite = _townManager.GetTownSite(Chapter1SpecialSiteIndex);
            var firstSiteRt = firstSite.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskTargetMain(firstSiteRt, Vector3.zero, 10f, true);
            SetFinger(FingerTweenType.Tap);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            HideFinger();

            var blueprintDialog = G.UiManager.GetAlreadyOpenDialog<IfBlueprintDialog>();
            var contentTf = blueprintDialog.transform.Find("BlueprintList/Viewport/Content");
            
            // Raised only for the highlight tour and lowered right after the loop.
            blueprintDialog.IsContructDisabledByTutorial = true;
            
            {
                // Children without an IfBlueprintDialogItem, such as other entries under the list
                // content, are skipped. With, say, five items the tour lasts five seconds.
                foreach (Transform child in contentTf)
                {
                    var item = child.GetComponent<IfBlueprintDialogItem>();

                    if (item == null)
                        continue;

                    var groupIconRt = item.transform.Find("PieceProgressBar/GroupIcon").GetComponent<RectTransform>();

                    SetMaskTargetGui(groupIconRt, Vector3.zero, 30f, true);

                    yield return new WaitForSeconds(1f);
                }
            }

            // Construction is allowed again before the closing talk.
            blueprintDialog.IsContructDisabledByTutorial = false;
            
            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSpecialSite3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice20",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSpecialSite4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice21",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialSpecialSite5)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice1",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);
            yield return ProcessNextStepTutorial();

            HideMask();
            HideFinger();

            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0);
        }

        /// <summary>
        /// Waits for Town mode with no modal open.
        /// </summary>
        IEnumerator ProcessCarnivalWait()
        {
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Waits for the carnival promoter to appear and be inside its interaction area, then
        /// points at it until the carnival start dialog opens. After a five-line talk the player
        /// presses Start. The step advances once the carnival reaches End, followed by a closing
        /// line.
        /// </summary>
        IEnumerator ProcessCarnival()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            Transform carnivalPromoter = null;
            var townGround = _townManager.gameObject.GetComponentInChildren<TownGround>();
            // Polls every 0.5 s for a TownGround child named CarnivalPromoter whose TownPeople
            // component reports IsInInteractionArea.
            while (true)
            {
                carnivalPromoter = townGround.transform.Find("CarnivalPromoter");
                if (carnivalPromoter != null)
                {
                    var tp = carnivalPromoter.GetComponent<TownPeople>();
                    if (tp.IsInInteractionArea)
                        break;
                }
                yield return new WaitForSeconds(0.5f);
            }

            var carnivalPromoterCanvas = carnivalPromoter.transform.Find("Canvas").GetComponent<RectTransform>();

            // Re-aims every 0.5 s for the same reason as in ProcessTownQuest, until the start
            // dialog is found open.
            while (true)
            {
                SetMaskTargetMain(carnivalPromoterCanvas.GetComponent<RectTransform>(), Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Tap, Vector3.down * 50f);
                yield return new WaitForSeconds(0.5f);

                if (G.UiManager.GetAlreadyOpenDialog<IfCarnivalStartDialog>() != null)
                    break;
            }

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Carnival,
                    Message = "#sb(TutorialCarnival1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice2",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Adviser,
                    Message = "#sb(TutorialCarnival2)",
                    Animation = "foot001_idle",
                    Sound = "Sound/Voice/BigVoice1",
                },                
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialCarnival3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice3",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Carnival,
                    Message = "#sb(TutorialCarnival4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice4",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Carnival,
                    Message = "#sb(TutorialCarnival5)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice5",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);

            var carnivalStartDialog = G.UiManager.GetAlreadyOpenDialog<IfCarnivalStartDialog>();
            var startButtonRt = carnivalStartDialog.transform.Find("Content/StartButton").GetComponent<RectTransform>();

            SetMaskTargetGui(startButtonRt, Vector3.zero, 100f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);

            // The mask is hidden while the carnival plays and restored as a blank focus once its
            // state is End.
            yield return new WaitUntil(() => G.MainContext.Carnival != null);

            HideMask();
            HideFinger();

            yield return new WaitUntil(() => G.MainContext.Carnival.State == CarnivalState.End);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            yield return ProcessNextStepTutorial();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Carnival,
                    Message = "#sb(TutorialCarnival6)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice6",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Needs chapter 2 with bit 0 of the play town's TownFlag set, then Town mode with no modal
        /// open.
        /// </summary>
        IEnumerator ProcessTotemWait()
        {
            yield return new WaitUntil(() => G.UserContext.User.Chapter == 2);
            yield return new WaitUntil(() => (G.UserContext.PlayTown.TownFlag & 1) != 0);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Spotlights the town totem, plays seven lines, leads the player into the totem dialog and
        /// presses its WorkButton. The step advances when the user's buffs contain the totem's
        /// buff.
        /// </summary>
        IEnumerator ProcessTotem()
        {
            var townTotem = _townManager.GetTownTotem();
            var townTotemCanvasRt = townTotem.transform.Find("Canvas").GetComponent<RectTransform>();

            // Point focus on the totem's canvas, 100-unit dim margin, no input opening while the
            // talk plays.
            SetMaskFocus(Camera.main, townTotemCanvasRt.position - G.UiManager.GuiRoot.transform.position, Vector2.zero, 100f, true);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice7",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice8",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice9",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice10",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Adviser,
                    Message = "#sb(TutorialTotem5)",
                    Animation = "foot001_idle",
                    Sound = "Sound/Voice/BigVoice1",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem6)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice11",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTotem7)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice12",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            yield return new WaitUntil(() => _talkPlayCo == null);

            SetMaskTargetMain(townTotemCanvasRt, Vector3.zero, 80f, true);
            SetFinger(FingerTweenType.Tap);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTotemDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            var totemDialog = G.UiManager.GetAlreadyOpenDialog<IfTotemDialog>();
            var workButtonRt = totemDialog.transform.Find("Content/WorkButton").GetComponent<RectTransform>();

            SetMaskTargetGui(workButtonRt, Vector3.zero, 100f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 30f);

            // Looks up the totem's data row by the totem's own DataId. That row's Id is the key
            // expected in G.UserContext.Buffs.
            var totemData = TownTotemData.Table.TryGet(townTotem.DataId);

            yield return new WaitUntil(() => G.UserContext.Buffs.ContainsKey(totemData.Id));
            yield return ProcessNextStepTutorial();

            HideMask();
            HideFinger();

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTotemDialog>() == null);
        }

        /// <summary>
        /// Waits for a time quest acceptor to exist. Its Canvas is captured once, then the wait
        /// continues until the acceptor is in its interaction area with at least two canvas
        /// children, and finally for Town mode with no modal open.
        /// </summary>
        IEnumerator ProcessTimeQuestWait()
        {
            yield return new WaitUntil(() => G.MainContext.TimeQuestAcceptor != null);
            var timeQuestAcceptorCanvas = G.MainContext.TimeQuestAcceptor.transform.Find("Canvas");
            yield return new WaitUntil(() => G.MainContext.TimeQuestAcceptor.IsInInteractionArea && timeQuestAcceptorCanvas.childCount >= 2);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Same shape as ProcessTownQuest, but for the time quest acceptor and its dialog's
        /// Content/Accept/Button. It ends with two more lines after the dialog is closed.
        /// </summary>
        IEnumerator ProcessTimeQuest()
        {
            var timeQuestAcceptorCanvas = G.MainContext.TimeQuestAcceptor.transform.Find("Canvas");

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTimeQuest1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice13",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var timeQuestAcceptorCanvasRt = timeQuestAcceptorCanvas.GetComponent<RectTransform>();

            // Re-aims every 0.5 s until the time quest dialog is open, then waits another half
            // second before locating its buttons.
            while (true)
            {
                SetMaskTargetMain(timeQuestAcceptorCanvasRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Tap, Vector3.down * 50f);
                yield return new WaitForSeconds(0.5f);

                if (G.UiManager.GetAlreadyOpenDialog<IfTimeQuestDialog>() != null)
                {
                    yield return new WaitForSeconds(0.5f);
                    break;
                }
            }

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var timeQuestDialog = G.UiManager.GetAlreadyOpenDialog<IfTimeQuestDialog>();
            var buttonRt = timeQuestDialog.transform.Find("Content/Accept/Button").GetComponent<RectTransform>();

            SetMaskTargetGui(buttonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            yield return new WaitUntil(() => G.UserContext.TimeQuest.State == QuestState.InReward);
            yield return ProcessNextStepTutorial();

            var closeButtonRt = timeQuestDialog.transform.Find("CloseButton").GetComponent<RectTransform>();

            SetMaskTargetGui(closeButtonRt, Vector3.zero, 20f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 50f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTimeQuestDialog>() == null);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTimeQuest2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice14",
                },
                new TalkData()
                {
                    IsLeft = true,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTimeQuest3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice15",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }
            yield return new WaitUntil(() => _talkPlayCo == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Needs chapter 3 with bit 0 of the play town's TownFlag set, then Town mode with no modal
        /// open.
        /// </summary>
        IEnumerator ProcessMiniGameWait()
        {
            yield return new WaitUntil(() => G.UserContext.User.Chapter == 3);
            yield return new WaitUntil(() => (G.UserContext.PlayTown.TownFlag & 1) != 0);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Points at the town mini game until its dialog opens, then plays two lines and advances.
        /// This step does not wait for the talk UI to close before hiding the mask.
        /// </summary>
        IEnumerator ProcessMiniGame()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialMiniGame1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice16",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            // Spotlit right after the first handshake, while the single line is still closing.
            var miniGame = _townManager.GetTownMiniGame();
            var miniGameRt = miniGame.transform.Find("Canvas").GetComponent<RectTransform>();

            SetMaskTargetMain(miniGameRt, Vector3.zero, 10f, true);

            SetFinger(FingerTweenType.Tap);
            yield return new WaitUntil(() => _talkPlayCo == null);
            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfMiniGameDialog>() != null);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialMiniGame2)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice17",
                },
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialMiniGame3)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice18",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            for (var index = 0; index < talkList.Count; ++index)
            {
                _isNextTalk = false;
                yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                _isGoNextTalk = true;
            }

            // Runs once both lines are acknowledged. HideMask follows without waiting on
            // _talkPlayCo, so the talk may still be animating shut.
            yield return ProcessNextStepTutorial();

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Needs chapter 4 and chapter progress of at least 100. After a fixed 1 s pause, it waits
        /// for Town mode with no modal open.
        /// </summary>
        IEnumerator ProcessTownManagementWait()
        {
            yield return new WaitUntil(() => G.UserContext.User.Chapter == 4);
            yield return new WaitUntil(() => G.UserContext.GetChapterProgress() >= 100);
            yield return new WaitForSeconds(1f);
            yield return new WaitUntil(() => G.UiManager.GetModalCount() == 0 && G.MainContext.GameUIMode == GameUIMode.Town);
        }

        /// <summary>
        /// Opens the sub-menu if it is closed, leads to its TownManagementButton, and explains the
        /// dialog with two lines before advancing. It waits for the dialog to close, then gives one
        /// final line.
        /// </summary>
        IEnumerator ProcessTownManagement()
        {
            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            var talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownManagement1)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice16",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            var subMenuRt = G.UiManager.GuiHudRoot.transform.Find("Menu/SubMenu").GetComponent<RectTransform>();

            // A negative anchored x is treated as closed, as in ProcessAlbum.
            if (subMenuRt.anchoredPosition.x < 0f)
            {
                var openButtonRt = subMenuRt.Find("OpenButton").GetComponent<RectTransform>();

                SetMaskTargetGui(openButtonRt, Vector3.zero, 50f, true);
                SetFinger(FingerTweenType.Click, Vector3.down * 50f);
                yield return new WaitUntil(() => subMenuRt.anchoredPosition.x >= 0f);
            }

            var townManagementButtonRt = subMenuRt.Find("Menu/TownManagementButton").GetComponent<RectTransform>();

            SetMaskTargetGui(townManagementButtonRt, Vector3.zero, 40f, true);
            SetFinger(FingerTweenType.Click, Vector3.down * 20f);

            yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTownManagementDialog>() != null);
            yield return new WaitForSeconds(0.5f);

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            {
                talkList = new List<TalkData>
                {
                    new TalkData()
                    {
                        IsLeft = false,
                        Portrait = TownTalkData.PortraitType.Ma,
                        Message = "#sb(TutorialTownManagement2)",
                        Animation = "talk",
                        Sound = "Sound/Voice/PeopleVoice17",
                    },
                    new TalkData()
                    {
                        IsLeft = false,
                        Portrait = TownTalkData.PortraitType.Ma,
                        Message = "#sb(TutorialTownManagement3)",
                        Animation = "talk",
                        Sound = "Sound/Voice/PeopleVoice18",
                    },
                };

                _talkPlayCo = StartCoroutine(TalkPlay(talkList));

                for (var index = 0; index < talkList.Count; ++index)
                {
                    _isNextTalk = false;
                    yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
                    _isGoNextTalk = true;
                }

                // Advanced after both lines are acknowledged. The mask is hidden so the player can
                // use the town management dialog freely until closing it.
                yield return ProcessNextStepTutorial();

                yield return new WaitUntil(() => _talkPlayCo == null);

                HideMask();
                HideFinger();

                yield return new WaitUntil(() => G.UiManager.GetAlreadyOpenDialog<IfTownManagementDialog>() == null);
            }

            SetMaskFocus(G.UiManager.GuiCamera, Vector3.zero, Vector2.zero, 10f);
            HideFinger();

            talkList = new List<TalkData>
            {
                new TalkData()
                {
                    IsLeft = false,
                    Portrait = TownTalkData.PortraitType.Ma,
                    Message = "#sb(TutorialTownManagement4)",
                    Animation = "talk",
                    Sound = "Sound/Voice/PeopleVoice19",
                },
            };

            _talkPlayCo = StartCoroutine(TalkPlay(talkList));

            _isNextTalk = false;
            yield return new WaitUntil(() => _isNextTalk && !_isGoNextTalk);
            _isGoNextTalk = true;

            yield return new WaitUntil(() => _talkPlayCo == null);

            HideMask();
            HideFinger();
        }

        /// <summary>
        /// Asks for confirmation, then asks the server to skip the tutorial. On error it shows the
        /// result code and leaves everything as it was. On success it releases ProcessNickname's
        /// first handshake and hides the skip button.
        /// </summary>
        IEnumerator ProcessSkipTutorial()
        {
            var handle = IfMsgBox.ShowQuestionBox("#sb(TutorialSkipAlert)", "#sb(Alert)", null, UiManager.ModalOption.BlackCurtain);

            yield return handle.WaitForHide();

            // Only an explicit No cancels. Any other returned answer continues to the skip
            // request.
            if ((IfMsgBox.QuestionResult)handle.ReturnValue == IfMsgBox.QuestionResult.No)
            {
                yield break;
            }
            
            UiManager.ShowWaitDialog(false);
            var t = G.User.SkipTutorial();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                
                if (re != null)
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();

                yield break;
            }

            // Satisfies ProcessNickname's pending first handshake. That coroutine then sees the
            // Completed step and returns.
            _isNextTalk = true;
            _skipButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Two-stage click. The typewriter tween is the only one targeted at this transform. While
        /// it runs, a click kills it, and its OnKill writes the full text. Once no such tween is
        /// running, a click flags the next entry.
        /// </summary>
        void OnButtonClick()
        {
            if (DOTween.IsTweening(transform))
                transform.DOKill();
            else
                _isNextTalk = true;
        }

        /// <summary>
        /// Runs the skip flow as its own coroutine, so the confirmation and server call proceed
        /// alongside the talk.
        /// </summary>
        void OnSkipButtonClick()
        {
            StartCoroutine(ProcessSkipTutorial());            
        }

        /// <summary>
        /// Plays one conversation. For each entry it shows that side's portrait, opens the balloon,
        /// types the translated message, and waits for the owning Process coroutine to set
        /// _isGoNextTalk. It then closes the balloon and slides the portrait out. At the end it
        /// destroys the portraits, closes the backdrop and clears _talkPlayCo.
        /// </summary>
        IEnumerator TalkPlay(List<TalkData> talkList)
        {
            // Not awaited. The backdrop opens at the same time as the first portrait slides in.
            _background.DOScaleY(1f, 0.4f);

            // Remembers which portrait each side is currently showing within this conversation. A
            // repeat on the same side swaps only the animation instead of reinstantiating the
            // prefab.
            TownTalkData.PortraitType? leftPortraitType = null;
            TownTalkData.PortraitType? rightPortraitType = null;

            var isSkipAppearance = false;
            _button.gameObject.SetActive(true);

            for (var i = 0; i < talkList.Count; ++i)
            {
                var talkData = talkList[i];
                var nextTalkData = i + 1 < talkList.Count ? talkList[i + 1] : null;
                // True when the next entry uses the same side and the same portrait. Then this
                // portrait neither slides out nor slides back in. For example, two consecutive
                // left Ma lines slide in once and out once.
                var isSkipExit = nextTalkData != null ? talkData.IsLeft == nextTalkData.IsLeft && 
                                                        talkData.Portrait == nextTalkData.Portrait : false;
                
                // Index 0 is the left talker and 1 the right, matching the order Awake added them.
                var talker = _talkerList[talkData.IsLeft ? 0 : 1];
                talker.Rt.gameObject.SetActive(true);
                if (talker.IsLeft)
                {
                    if (leftPortraitType != null)
                    {
                        if (leftPortraitType.Value != talkData.Portrait)
                        {
                            leftPortraitType = talkData.Portrait;
                            // A different portrait on the same side replaces the loaded one.
                            // Destroy takes effect at the end of the frame, and the new prefab is
                            // instantiated under the same Spine parent.
                            Destroy(talker.Spine.GetChild(0).gameObject);
                            LoadPortraitAndAnimation(talkData, talker.Spine);
                        }
                        else
                        {
                            // Same portrait as before on this side, so only the looping animation
                            // on the existing instance is switched.
                            SetAnimation(talker.Spine.GetChild(0).gameObject, talkData.Animation);
                        }
                    }
                    else
                    {
                        leftPortraitType = talkData.Portrait;
                        LoadPortraitAndAnimation(talkData, talker.Spine);
                    }
                }
                else
                {
                    if (rightPortraitType != null)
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
                    else
                    {
                        rightPortraitType = talkData.Portrait;
                        LoadPortraitAndAnimation(talkData, talker.Spine);
                    }
                }

                talker.Name.Text = talkData.Portrait.Translate();
                // Cached from the first balloon seen. The balloon is then zeroed to start its grow
                // tween from nothing.
                if (_balloonWidth == 0f)
                    _balloonWidth = talker.BalloonRt.sizeDelta.x;

                talker.BalloonRt.sizeDelta = new Vector2(0f, talker.BalloonRt.sizeDelta.y);
                talker.Message.text = string.Empty;
                // Off-screen start offset: minus the portrait width for the left side, plus it for
                // the right. The same value is reused as the exit target.
                var protraitWidth = talker.IsLeft ? -talker.PortraitRt.sizeDelta.x : talker.PortraitRt.sizeDelta.x;
                // Skipped when the previous entry kept this portrait on screen. The flag is
                // consumed here so it applies to one entry only.
                if (!isSkipAppearance)
                {
                    talker.PortraitRt.anchoredPosition = new Vector2(protraitWidth, talker.PortraitRt.anchoredPosition.y);
                    talker.PortraitRt.DOAnchorPosX(0f, 0.4f);
                    yield return new WaitWhile(() => DOTween.IsTweening(talker.PortraitRt));
                }
                else
                    isSkipAppearance = false;
                
                // The balloon grows to full width over 0.3 s. The button becomes interactable only
                // after that, so clicks during the open animation are ignored.
                talker.BalloonRt.DOSizeDelta(new Vector2(_balloonWidth, talker.BalloonRt.sizeDelta.y), 0.3f);
                yield return new WaitWhile(() => DOTween.IsTweening(talker.BalloonRt));
                _button.interactable = true;

                G.SoundManager.PlaySfx(talkData.Sound);
                var translateText = TextLocalizer.ReplaceNicknameTag(talkData.Message.Translate());
                // Types at 10 characters per second: a 45-character message takes 4.5 s. Targeting
                // this transform lets OnButtonClick detect and kill the tween, and OnKill writes
                // the complete text so a killed tween never leaves it cut short.
                talker.Message.DOText(translateText, translateText.Length / 10f).SetTarget(transform).SetEase(Ease.Linear).OnKill(() => 
                {
                    talker.Message.text = translateText;
                });

                // Waits for the typing to finish, whether by completion or by a click. Only then
                // does it wait for the Process coroutine's handshake.
                yield return new WaitWhile(() => DOTween.IsTweening(transform));
                // The handshake. Clearing the flag here lets the Process coroutine's next wait
                // (_isNextTalk && !_isGoNextTalk) pass on the following click.
                yield return new WaitUntil(() => _isGoNextTalk);
                _isGoNextTalk = false;

                // Input is disabled and the text cleared before the balloon collapses, so a click
                // during the closing animation cannot count toward the next entry.
                _button.interactable = false;
                talker.Message.text = string.Empty;
                talker.BalloonRt.DOSizeDelta(new Vector2(0f, talker.BalloonRt.sizeDelta.y), 0.3f);
                yield return new WaitWhile(() => DOTween.IsTweening(talker.BalloonRt));

                // The exit slide is not awaited. The next entry starts at once, so an entry on the
                // other side can slide in while this one slides out.
                if (!isSkipExit)
                    talker.PortraitRt.DOAnchorPosX(protraitWidth, 0.4f);
                else
                    isSkipAppearance = true;
            }

            // Destroys whatever portrait instance is still under each Spine parent, so the next
            // conversation starts with empty slots.
            foreach (var talker in _talkerList)
            {
                if (talker.Spine.childCount > 0)
                    Destroy(talker.Spine.GetChild(0).gameObject);
            }

            // _talkPlayCo is cleared only after the backdrop tween ends. Process coroutines
            // waiting on it therefore resume with the talk UI fully closed.
            _background.DOScaleY(0f, 0.4f);
            _button.gameObject.SetActive(false);
            yield return new WaitWhile(() => DOTween.IsTweening(_background));

            _talkPlayCo = null;
        }

        /// <summary>
        /// Instantiates the prefab named after the portrait enum value under Prefab/Etc, parented
        /// to the given Spine slot, and starts its animation.
        /// </summary>
        void LoadPortraitAndAnimation(TalkData data, Transform parent)
        {
            var go = G.ResourceManager.Instantiate($"Prefab/Etc/{data.Portrait}", parent);
            SetAnimation(go, data.Animation);
        }

        /// <summary>
        /// Plays the named animation on track 0 in a loop on the first SkeletonGraphic found under
        /// the object.
        /// </summary>
        void SetAnimation(GameObject go, string animation)
        {
            var skeletonGraphic = go.GetComponentInChildren<Spine.Unity.SkeletonGraphic>();
            skeletonGraphic.AnimationState.SetAnimation(0, animation, true);
        }

        /// <summary>
        /// Targets a world-space canvas seen through Camera.main. _camera must be set before
        /// SetMaskTarget because RefreshMask projects through it.
        /// </summary>
        void SetMaskTargetMain(RectTransform target, Vector3 offset, float marginInPixel = 10f, bool isVisibleMask = false)
        {
            _camera = Camera.main;
            SetMaskTarget(target, offset, marginInPixel, isVisibleMask);
        }

        /// <summary>
        /// Targets a HUD or dialog element seen through the GUI camera.
        /// </summary>
        void SetMaskTargetGui(RectTransform target, Vector3 offset, float marginInPixel = 10f, bool isVisibleMask = false)
        {
            _camera = G.UiManager.GuiCamera;
            SetMaskTarget(target, offset, marginInPixel, isVisibleMask);
        }

        /// <summary>
        /// Stores a live RectTransform target and refreshes once. Later movement of the target is
        /// not followed unless this is called again, which is why several steps re-aim in loops or
        /// through WaitAndTrackMaskTarget.
        /// </summary>
        void SetMaskTarget(RectTransform target, Vector3 offset, float marginInPixel, bool isVisibleMask)
        {
            if (_maskGo.activeSelf == false)
                _maskGo.SetActive(true);

            _target = target;
            _targetOffset = offset;
            _marginInPixel = marginInPixel;
            _isVisibleMask = isVisibleMask;

            RefreshMask();
        }

        /// <summary>
        /// Focuses on a point or box instead of a RectTransform. pos is relative to GuiRoot,
        /// because GuiRoot's position is added here. Callers pass targetRt.position minus that
        /// position to land exactly on a world position, or Vector3.zero to land on GuiRoot itself.
        /// </summary>
        void SetMaskFocus(Camera camera, Vector3 pos, Vector2 size, float marginInPixel = 10f, bool isVisibleMask = false)
        {
            if (_maskGo.activeSelf == false)
                _maskGo.SetActive(true);

            _target = null;
            _camera = camera;
            _pos = pos + G.UiManager.GuiRoot.transform.position;
            _size = size;
            _marginInPixel = marginInPixel;
            _isVisibleMask = isVisibleMask;

            RefreshMask();
        }

        /// <summary>
        /// Starts the finger animation at the centre panel's position with an optional offset. The
        /// final argument is passed through to FingerAnimation unchanged.
        /// </summary>
        void SetFinger(FingerTweenType type, Vector2? offset = null, bool rotateVertical = false)
        {
            FingerAnimation.SetFinger(_finger, type, offset, rotateVertical, -1);
        }

        /// <summary>
        /// Projects the target rectangle into viewport space as 0 to 1 fractions and uses them as
        /// anchors. The eight input panels and nine image panels then tile the screen around the
        /// rectangle. For example, a target spanning x 0.4 to 0.6 and y 0.3 to 0.5 anchors the left
        /// column over x 0 to 0.4 and the right column over x 0.6 to 1.
        /// </summary>
        void RefreshMask()
        {
            var corners = new Vector3[4];
            // Corner 0 is bottom-left and corner 2 is top-right, either from GetWorldCorners or
            // built from _pos plus or minus _size. Only those two corners are used below.
            if (_target != null)
            {
                _target.GetWorldCorners(corners);
            }
            else
            {
                // With _size zero, both corners equal _pos. min and max then coincide, and the
                // input panels leave no opening at all.
                var extentsX = _size.x;
                var extentsY = _size.y;
                corners[0] = _pos + new Vector3(-extentsX, -extentsY, 0f);
                corners[2] = _pos + new Vector3(extentsX, extentsY, 0f);
            }

            Vector3 min, max;
            if (_camera.orthographic == true)
            {
                var minPoint = RectTransformUtility.WorldToScreenPoint(_camera, corners[0] + _targetOffset);
                var maxPoint = RectTransformUtility.WorldToScreenPoint(_camera, corners[2] + _targetOffset);
                
                min = _camera.ScreenToViewportPoint(minPoint);
                max = _camera.ScreenToViewportPoint(maxPoint);
            }
            else
            {
                // For a perspective camera, the corner values are passed to ScreenToViewportPoint
                // without a world-to-screen step, and _targetOffset is not added.
                min = _camera.ScreenToViewportPoint(corners[0]);
                max = _camera.ScreenToViewportPoint(corners[2]);
            }

            // The dim layer is toggled and faded only when the requested visibility changes.
            // Repeated refreshes with the same setting do not restart the 1 s fade to alpha 0.5 or
            // 0.
            if (_isVisibleMask != _imageMasks.gameObject.activeSelf)
            {
                _imageMasks.gameObject.SetActive(_isVisibleMask);
                _maskImageList.ForEach(img => { img.DOFade(_isVisibleMask ? 0.5f : 0f, 1f); });
            }

            var xMin = min.x;
            var xMax = max.x;
            var yMin = min.y;
            var yMax = max.y;

            // Left column: top part from yMax to 1, middle from yMin to yMax, bottom from 0 to
            // yMin, all from x 0 to xMin.
            _iMaskLT.anchorMin = new Vector2(0.0f, yMax);
            _iMaskLM.anchorMin = new Vector2(0.0f, yMin);
            _iMaskLB.anchorMin = new Vector2(0.0f, 0f);

            _iMaskLT.anchorMax = new Vector2(xMin, 1.0f);
            _iMaskLM.anchorMax = new Vector2(xMin, yMax);
            _iMaskLB.anchorMax = new Vector2(xMin, yMin);

            // Right column: the same three parts spanning x from xMax to 1.
            _iMaskRT.anchorMin = new Vector2(xMax, yMax);
            _iMaskRM.anchorMin = new Vector2(xMax, yMin);
            _iMaskRB.anchorMin = new Vector2(xMax, 0f);

            _iMaskRT.anchorMax = new Vector2(1.0f, 1.0f);
            _iMaskRM.anchorMax = new Vector2(1.0f, yMax);
            _iMaskRB.anchorMax = new Vector2(1.0f, yMin);

            // Centre column above and below the target. With no centre-middle input panel, the
            // target rectangle is the one area left open.
            _iMaskCT.anchorMin = new Vector2(xMin, yMax);
            _iMaskCB.anchorMin = new Vector2(xMin, 0f);

            _iMaskCT.anchorMax = new Vector2(xMax, 1.0f);
            _iMaskCB.anchorMax = new Vector2(xMax, yMin);

            // The image panels use the same anchors as the input panels, plus a centre-middle
            // piece. The margin offsets applied below are what set them apart.
            var xMin2 = min.x;
            var xMax2 = max.x;
            var yMin2 = min.y;
            var yMax2 = max.y;

            _mMaskLT.anchorMin = new Vector2(0.0f, yMax2);
            _mMaskLM.anchorMin = new Vector2(0.0f, yMin2);
            _mMaskLB.anchorMin = new Vector2(0.0f, 0f);

            _mMaskLT.anchorMax = new Vector2(xMin2, 1.0f);
            _mMaskLM.anchorMax = new Vector2(xMin2, yMax2);
            _mMaskLB.anchorMax = new Vector2(xMin2, yMin2);

            _mMaskRT.anchorMin = new Vector2(xMax2, yMax2);
            _mMaskRM.anchorMin = new Vector2(xMax2, yMin2);
            _mMaskRB.anchorMin = new Vector2(xMax2, 0f);

            _mMaskRT.anchorMax = new Vector2(1.0f, 1.0f);
            _mMaskRM.anchorMax = new Vector2(1.0f, yMax2);
            _mMaskRB.anchorMax = new Vector2(1.0f, yMin2);

            _mMaskCT.anchorMin = new Vector2(xMin2, yMax2);
            _mMaskCM.anchorMin = new Vector2(xMin2, yMin2);
            _mMaskCB.anchorMin = new Vector2(xMin2, 0f);

            _mMaskCT.anchorMax = new Vector2(xMax2, 1.0f);
            _mMaskCM.anchorMax = new Vector2(xMax2, yMax2);
            _mMaskCB.anchorMax = new Vector2(xMax2, yMin2);

            // The half-margin shifts below assume a centred pivot. It is set explicitly here on
            // the left and right columns.
            var pivotCenter = new Vector2(0.5f, 0.5f);

            _mMaskLT.pivot = pivotCenter;
            _mMaskLM.pivot = pivotCenter;
            _mMaskLB.pivot = pivotCenter;

            _mMaskLT.pivot = pivotCenter;
            _mMaskLM.pivot = pivotCenter;
            _mMaskLB.pivot = pivotCenter;

            _mMaskRT.pivot = pivotCenter;
            _mMaskRM.pivot = pivotCenter;
            _mMaskRB.pivot = pivotCenter;

            // Worked example with margin 10: a left-top panel anchored over a 300-unit-wide area
            // shrinks to 290 and shifts 5 left, so its right edge moves 10 units away from the
            // target. It also loses 10 in height and shifts 5 up, so its bottom edge rises 10.
            var pixel = _marginInPixel;

            _mMaskLT.sizeDelta = new Vector2(-pixel, -pixel);
            // Middle side panels lose the margin in width but gain twice the margin in height.
            // This covers the 10-unit strips the corner panels gave up above and below.
            _mMaskLM.sizeDelta = new Vector2(-pixel, pixel * 2f);
            _mMaskLB.sizeDelta = new Vector2(-pixel, -pixel);

            _mMaskLT.anchoredPosition = new Vector2(-pixel * 0.5f, pixel * 0.5f);
            _mMaskLM.anchoredPosition = new Vector2(-pixel * 0.5f, 0f);
            _mMaskLB.anchoredPosition = new Vector2(-pixel * 0.5f, -pixel * 0.5f);

            _mMaskRT.sizeDelta = new Vector2(-pixel, -pixel);
            _mMaskRM.sizeDelta = new Vector2(-pixel, pixel * 2f);
            _mMaskRB.sizeDelta = new Vector2(-pixel, -pixel);

            _mMaskRT.anchoredPosition = new Vector2(pixel * 0.5f, pixel * 0.5f);
            _mMaskRM.anchoredPosition = new Vector2(pixel * 0.5f, 0f);
            _mMaskRB.anchoredPosition = new Vector2(pixel * 0.5f, -pixel * 0.5f);

            // Centre-top and centre-bottom widen by the margin on each side and pull back by it
            // vertically, matching the corner panels around them.
            _mMaskCT.sizeDelta = new Vector2(pixel * 2f, -pixel);
            // Centre-middle spans the target grown by the margin on every side. A 100 by 40 target
            // with margin 10 gives a 120 by 60 panel, which exactly fills the space the eight
            // outer panels leave. The finger rides on this panel.
            _mMaskCM.sizeDelta = new Vector2(pixel * 2f, pixel * 2f);
            _mMaskCB.sizeDelta = new Vector2(pixel * 2f, -pixel);

            _mMaskCT.anchoredPosition = new Vector2(0f, pixel * 0.5f);
            _mMaskCM.anchoredPosition = new Vector2(0f, 0f);
            _mMaskCB.anchoredPosition = new Vector2(0f, -pixel * 0.5f);
        }

        /// <summary>
        /// Deactivates the whole mask, including the input panels and the finger under it. The next
        /// SetMaskTarget or SetMaskFocus reactivates it.
        /// </summary>
        void HideMask()
        {
            _maskGo.SetActive(false);
        }

        /// <summary>
        /// Hides the finger without changing the mask.
        /// </summary>
        void HideFinger()
        {
            FingerAnimation.HideFinger(_finger);
        }
        
        /// <summary>
        /// References to one side's talk UI, built in Awake from the Left or Right child. TalkPlay
        /// uses it to position the portrait, size the balloon and write the message and name.
        /// </summary>
        public class Talker
        {
            public bool IsLeft { get; set; }
            public RectTransform Rt { get; set; }
            public RectTransform BalloonRt { get; set; }
            public Text Message { get; set; }
            public RectTransform PortraitRt { get; set; }
            public Transform Spine { get; set; }
            public TextLocalizer Name { get; set; }
        }
        /// <summary>
        /// Holds exactly two Talkers after Awake: left at index 0, right at index 1. TalkPlay
        /// relies on this indexing.
        /// </summary>
        private List<Talker> _talkerList = new List<Talker>();
        
        /// <summary>
        /// One line of a conversation: the side to show it on, the portrait prefab and looping
        /// animation name, the localization key to translate and type out, and the sound played
        /// when typing starts.
        /// </summary>
        public class TalkData
        {
            public bool IsLeft { get; set; }
            public TownTalkData.PortraitType Portrait { get; set; }
            public string Message { get; set; }
            public string Animation { get; set; }
            public string Sound { get; set; }
        }
    }
}
