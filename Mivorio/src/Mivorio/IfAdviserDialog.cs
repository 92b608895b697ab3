/*
 * Drives an adviser screen with a fixed row of assigned-adviser slots at the top, a pooled scroll
 * list of every adviser in the TownPeopleData table, and a gacha purchase button. Slot buttons and
 * list-item buttons share a small selection state (AssignState, AssignSlotIndex,
 * AssignPeopleDataId). That state decides whether a click selects a slot, assigns an adviser or
 * retires one. Server calls run as coroutines on this dialog through G.User, and success comes
 * back as game events that clear the selection and call Refresh. Awake must run before OnShow, and
 * OnShow before Refresh, because Refresh uses the pooled scroll rect built in OnShow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Domain;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfAdviserDialog : UiDialog
    {
        /// <summary>
        /// Selection modes. None means nothing is pending. Assign means a list item was picked
        /// while every slot was full, and its id is waiting in AssignPeopleDataId for a slot click.
        /// AssignAndRetire means the filled slot in AssignSlotIndex is selected: clicking it again
        /// retires it, and a list-item assign replaces it.
        /// </summary>
        public enum State
        {
            None,
            Assign,
            AssignAndRetire,
        }

        /// <summary>
        /// UI references for one top slot, filled in Awake. SlotIndex is the index passed to
        /// G.UserContext.GetAdviser and to the assign and retire requests.
        /// </summary>
        class AdviserSlot
        {
            public int SlotIndex { get; set; }
            public IfAdviserDialog Parent { get; set; }
            public Image BackgroundImage { get; set; }
            public Transform AssignedTf { get; set; }
            public TextLocalizer NameText { get; set; }
            public Transform AdviserImageTf { get; set; }
            public Image AdviserImage { get; set; }
            public List<Image> AdviserGroupIcons = new List<Image>();

            public Transform AdviserStatTf { get; set; }
            public List<AdviserStatAbility> AdviserAbilityGroups = new List<AdviserStatAbility> ();

            public Text LevelText { get; set; }
            public GameObject ChangeImageGo { get; set; }
            public GameObject RetireImageGo { get; set; }
            public GameObject AssignImageGo { get; set; }

            public AdviserSlot (int slotIndex, IfAdviserDialog parent)
            {
                SlotIndex = slotIndex;
                Parent = parent;
            }

            /// <summary>
            /// Only a filled slot (data id above zero) flips. The panel that is currently active
            /// becomes the one flipped away.
            /// </summary>
            public void OnFlipButtonClick ()
            {
                if (G.UserContext.GetAdviser (SlotIndex) > 0) {
                    if (AdviserImageTf.gameObject.activeSelf) {
                        TweenHelper.PlayFlipPanel (AdviserImageTf.gameObject, AdviserStatTf.gameObject, false, false);
                    } else {
                        TweenHelper.PlayFlipPanel (AdviserStatTf.gameObject, AdviserImageTf.gameObject, false, false);
                    }
                }
            }

            /// <summary>
            /// Advances the shared selection for a click on this slot. Example: in None with slot 1
            /// filled, the state becomes AssignAndRetire with AssignSlotIndex 1. A second click on
            /// slot 1 starts the retire, while a click on filled slot 0 moves the selection there.
            /// In Assign, the stored adviser is sent to this slot and the state is left as is;
            /// OnGeAssignAdviserChanged is what clears it.
            /// </summary>
            public void OnChangeButtonClick ()
            {
                switch (Parent.AssignState) {
                case State.None:
                    if (G.UserContext.GetAdviser (SlotIndex) == 0) {
                        Parent.AssignState = State.None;
                        Parent.AssignSlotIndex = -1;
                    } else {
                        Parent.AssignState = State.AssignAndRetire;
                        Parent.AssignSlotIndex = SlotIndex;
                    }
                    break;
                case State.Assign:
                    Parent.InvokeProcessAssignAdviser (SlotIndex, Parent.AssignPeopleDataId);
                    break;
                case State.AssignAndRetire:
                    // Selecting an empty slot cancels the selection instead of moving it.
                    if (G.UserContext.GetAdviser (SlotIndex) == 0) {
                        Parent.AssignState = State.None;
                        Parent.AssignSlotIndex = -1;
                    } else if (Parent.AssignSlotIndex == SlotIndex) {
                        Parent.StartCoroutine (Parent.ProcessRetireAdviser (SlotIndex));
                    } else {
                        Parent.AssignState = State.AssignAndRetire;
                        Parent.AssignSlotIndex = SlotIndex;
                    }
                    break;
                }

                // Button icons are redrawn after every branch, because any slot's icon may depend
                // on the new selection.
                Parent.UpdateChangeButtonImage ();
            }
        }

        public IfAdviserDialogItem ChildItem;

        /// <summary>
        /// Sized by GameConst.AssignAdviserCount; each entry's position equals its SlotIndex.
        /// </summary>
        readonly AdviserSlot[] _adviserSlots = new AdviserSlot[GameConst.AssignAdviserCount];

        Transform _gachaCostTf;
        Text _gachaCostText;
        ScrollRectEx _scrollRect;
        PooledScrollRect _pooledScrollRect;
        TableLayoutGroup _tableLayoutGroup;
        /// <summary>
        /// Height of one list row including row spacing, used to turn viewport height into a row
        /// count.
        /// </summary>
        float _itemHeight;
        /// <summary>
        /// Zero until the first tutorial scroll measures it.
        /// </summary>
        float _visibleItemCount;
        /// <summary>
        /// Row count of the adviser list, computed in OnShow.
        /// </summary>
        float _totalLineCount;
        /// <summary>
        /// True while a gacha purchase and its result dialog are in progress;
        /// ProcessAdviserAddedOrModified waits on it so the list does not refresh under the result
        /// dialog.
        /// </summary>
        bool _isBuyAdviserGachaRefreshWait;

        /// <summary>
        /// Escape cannot close the dialog during the FortressUpgrade or AdviserGacha tutorial
        /// steps.
        /// </summary>
        public override bool IsHidableByEscapeInput {
            get { return !IsOnTutorial; }
        }

        public bool IsOnTutorial {
            get {
                return (G.UserContext.User.TutorialStep == TutorialStep.FortressUpgrade ||
                        G.UserContext.User.TutorialStep ==
                        TutorialStep.AdviserGacha);
            }
        }

        public override UiDialogAnchor ShowAndHideAnchor {
            get { return UiDialogAnchor.LeftBottom; }
        }

        public State AssignState { get; set; }

        public int AssignSlotIndex { get; set; }

        public int AssignPeopleDataId { get; set; }

        /// <summary>
        /// Binds the prefab hierarchy by path, so renaming any child named here breaks the lookup.
        /// Slot i reads "Advisers/Adviser{i+1}", so slot 0 binds Adviser1. Group icons and stat
        /// entries are collected in child order. Refresh indexes positions 0 to 2 of each list, so
        /// each needs at least three children.
        /// </summary>
        void Awake ()
        {
            // Starts with no selection; -1 matches no SlotIndex in UpdateChangeButtonImage.
            AssignState = State.None;
            AssignSlotIndex = -1;

            transform.Find ("CloseButton").GetComponent<Button> ().onClick.AddListener (OnDialogCloseButtonClick);

            _scrollRect = transform.Find ("AdviserList").GetComponent<ScrollRectEx> ();
            _tableLayoutGroup = _scrollRect.content.GetComponent<TableLayoutGroup> ();

            var assignedAndGachaTf = _scrollRect.content.Find ("AssignedAndGacha");

            for (int i = 0; i < GameConst.AssignAdviserCount; i++) {
                var adviserSlot = new AdviserSlot (i, this);

                var adviserTf = assignedAndGachaTf.Find (string.Format ("Advisers/Adviser{0}", i + 1));
                adviserSlot.BackgroundImage = adviserTf.Find ("Background").GetComponent<Image> ();
                adviserSlot.AssignedTf = adviserTf.Find ("Assigned");
                adviserSlot.NameText = adviserSlot.AssignedTf.Find ("NameText").GetComponent<TextLocalizer> ();
                adviserSlot.AdviserImageTf = adviserSlot.AssignedTf.Find ("AdviserImage");
                adviserSlot.AdviserImage = adviserSlot.AdviserImageTf.Find ("Image").GetComponent<Image> ();
                var groupIcons = adviserSlot.AdviserImageTf.Find ("GroupIcons");
                foreach (Transform gi in groupIcons) {
                    adviserSlot.AdviserGroupIcons.Add (gi.GetComponent<Image> ());
                }
                adviserSlot.AdviserStatTf = adviserSlot.AssignedTf.Find ("AdviserStat");
                foreach (Transform asg in adviserSlot.AdviserStatTf) {
                    adviserSlot.AdviserAbilityGroups.Add (new AdviserStatAbility () {
                        Go = asg.gameObject,
                        GroupIcon = asg.GetComponent<Image> (),
                        AbilityText = asg.GetComponentInChildren<Text> (),
                    });
                }
                adviserSlot.AssignedTf.Find ("FlipButton").GetComponent<Button> ().onClick.AddListener (adviserSlot.OnFlipButtonClick);
                adviserSlot.LevelText = adviserSlot.AssignedTf.Find ("LevelText").GetComponent<Text> ();

                var changeButton = adviserTf.Find ("ChangeButton").GetComponent<Button> ();
                changeButton.onClick.AddListener (adviserSlot.OnChangeButtonClick);
                adviserSlot.ChangeImageGo = changeButton.transform.Find ("ChangeImage").gameObject;
                adviserSlot.RetireImageGo = changeButton.transform.Find ("RetireImage").gameObject;
                adviserSlot.AssignImageGo = changeButton.transform.Find ("AssignImage").gameObject;

                _adviserSlots [i] = adviserSlot;
            }

            var gachaButton = assignedAndGachaTf.Find ("GachaButton").GetComponent<Button> ();
            gachaButton.onClick.AddListener (OnGachaButtonClick);
            _gachaCostTf = gachaButton.transform.Find ("Cost");
            _gachaCostText = _gachaCostTf.Find ("Text").GetComponent<Text> ();
        }

        /// <summary>
        /// Rebuilds the pooled scroll rect on every show. The list data is the id of every adviser
        /// in table order, owned or not, and IfAdviserDialogItem.Setup picks its id by Placement.
        /// </summary>
        public override void OnShow (object param)
        {
            _pooledScrollRect = new PooledScrollRect (this, _scrollRect, _tableLayoutGroup);
            _pooledScrollRect.ListData = TownPeopleData.Table.AdviserDataList.ConvertAll (d => d.Id);
            _pooledScrollRect.ElementSize = _tableLayoutGroup.ColumnHeights [0];
            _pooledScrollRect.Spacing = _tableLayoutGroup.RowSpacing;
            _pooledScrollRect.Template = ChildItem;
            _pooledScrollRect.Setup ();

            _itemHeight = _tableLayoutGroup.MinimumRowHeight + _tableLayoutGroup.RowSpacing;
            // Float division keeps the fraction and the remainder check adds one more. For
            // example, 10 advisers in 3 columns gives 3.33 + 1 = 4.33.
            _totalLineCount = (float)TownPeopleData.Table.AdviserDataList.Count / (float)_tableLayoutGroup.ColumnWidths.Length;
            if (TownPeopleData.Table.AdviserDataList.Count % _tableLayoutGroup.ColumnWidths.Length != 0) {
                _totalLineCount += 1;
            }

            Refresh ();
        }

        void OnEnable ()
        {
            // Handlers are registered only while the dialog is enabled, and each one is removed in
            // OnDisable.
            G.GameEventSystem.RegisterHandler (typeof(GeAssignAdviserChanged), OnGeAssignAdviserChanged);
            G.GameEventSystem.RegisterHandler (typeof(GeAdviserAddedOrModified), OnGeAdviserAddedOrModified);
            G.GameEventSystem.RegisterHandler (typeof(GeTutorialStepChanged), OnGeTutorialStepChanged);
            G.GameEventSystem.RegisterHandler (typeof(GeTutorialStarted), OnGeTutorialStarted);
        }

        void OnDisable ()
        {
            G.GameEventSystem.UnregisterHandler (typeof(GeAssignAdviserChanged), OnGeAssignAdviserChanged);
            G.GameEventSystem.UnregisterHandler (typeof(GeAdviserAddedOrModified), OnGeAdviserAddedOrModified);
            G.GameEventSystem.UnregisterHandler (typeof(GeTutorialStepChanged), OnGeTutorialStepChanged);
            G.GameEventSystem.UnregisterHandler (typeof(GeTutorialStarted), OnGeTutorialStarted);
        }

        /// <summary>
        /// Any change to assignments ends the pending selection and redraws everything.
        /// </summary>
        void OnGeAssignAdviserChanged (IGameEvent arg)
        {
            AssignState = State.None;
            AssignSlotIndex = -1;
            UpdateChangeButtonImage ();

            Refresh ();
        }

        void OnGeAdviserAddedOrModified (IGameEvent arg)
        {
            // The cast relies on this handler being registered only for GeAdviserAddedOrModified.
            var e = arg as GeAdviserAddedOrModified;
            StartCoroutine (ProcessAdviserAddedOrModified (e.DataId));
        }

        void OnGeTutorialStepChanged (IGameEvent arg)
        {
            UpdateScrollEnabled ();
        }

        void OnGeTutorialStarted (IGameEvent arg)
        {
            UpdateScrollEnabled ();
        }

        /// <summary>
        /// Waits until any gacha purchase has finished showing its result. Outside the AdviserGacha
        /// tutorial step it only refreshes. Inside that step it scrolls the list to the row of the
        /// new adviser first.
        /// </summary>
        IEnumerator ProcessAdviserAddedOrModified (int dataId)
        {
            yield return new WaitUntil (() => !_isBuyAdviserGachaRefreshWait);

            if (G.UserContext.User.TutorialStep != TutorialStep.AdviserGacha) {
                Refresh ();
                yield break;
            }

            // Measured lazily, when the viewport already has its laid-out height.
            if (_visibleItemCount == 0) {
                _visibleItemCount = _scrollRect.viewport.rect.height / _itemHeight;
            }

            var pickDataId = dataId;
            var pickIndex = TownPeopleData.Table.AdviserDataList.FindIndex (d => d.Id == pickDataId);
            // Integer division gives the row: index 7 with 3 columns is row 2.
            var targetLine = pickIndex / _tableLayoutGroup.ColumnWidths.Length;

            // Normalized position 1 is the top. Example: 4.33 total rows, 2 visible, row 1 gives 1
            // - (1/2.33) * 1 ≈ 0.57. Clamp01 keeps far rows at 0.
            var goalPos = Mathf.Clamp01 (1f - (1f / (_totalLineCount - _visibleItemCount)) * targetLine);
            var dist = Mathf.Abs (_scrollRect.verticalNormalizedPosition - goalPos);
            var seq = DOTween.Sequence ();
            // The tween lasts the distance to cover plus 0.4 seconds, so short moves still
            // animate.
            seq.Append (_scrollRect.DOVerticalNormalizedPos (goalPos, dist + 0.4f, false));

            // Whether the target element is active is checked before the scroll starts. Only then
            // is the refresh chained onto the tween's completion.
            if (_pooledScrollRect.IsExistActiveElement (pickIndex)) {
                seq.OnComplete (() => {
                    Refresh ();
                });
            }
        }

        void OnGachaButtonClick ()
        {
            StartCoroutine (ProcessBuyAdviserGacha (_gachaCostTf));
        }

        /// <summary>
        /// Checks points locally first, punching the cost label and alerting without a request. The
        /// server can still answer NotEnoughPoint, which gets the same feedback. The wait flag is
        /// cleared on failure or once the gacha result dialog hides.
        /// </summary>
        IEnumerator ProcessBuyAdviserGacha (Transform costTf)
        {
            if (G.UserContext.User.Point < GameConst.Data.GetAdviserGachaPoint (G.UserContext.User.AdviserGachaOpenCount)) {
                TweenHelper.PlayMagPunch (costTf);
                IfMsgBox.ShowMsgBox ("#sb(NotEnoughPoint)", "#sb(Alert)", UiManager.ModalOption.BlackCurtain, null);
                yield break;
            }

            _isBuyAdviserGachaRefreshWait = true;

            UiManager.ShowWaitDialog ();
            var t = G.User.BuyAdviserGacha ();
            yield return t.WaitHandle;
            UiManager.HideWaitDialog ();

            // Only ResultException failures are reported to the user; the wait flag is cleared
            // either way.
            if (t.Exception != null) {
                _isBuyAdviserGachaRefreshWait = false;
                var re = t.Exception as ResultException;
                if (re != null) {
                    if (re.ResultCode == ResultCode.NotEnoughPoint) {
                        TweenHelper.PlayMagPunch (costTf);
                        IfMsgBox.ShowMsgBox ("#sb(NotEnoughPoint)", "#sb(Alert)", UiManager.ModalOption.BlackCurtain, null);
                    } else {
                        yield return IfMsgBox.ShowMsgBox (re.ResultCode, null, UiManager.ModalOption.None).WaitForHide ();
                    }
                }
                yield break;
            }

            // Items 2 to 4 of the result tuple become the result dialog's parameters.
            var param = new IfAdviserGachaDialog.Param () {
                DataId = t.Result.Item2,
                IsNew = t.Result.Item3,
                IsGradeUp = t.Result.Item4
            };
            yield return G.UiManager.ShowModalPrefab ("Prefab/Ui/AdviserGachaDialog", UiManager.ModalOption.BlackCurtain, param).WaitForHide ();

            _isBuyAdviserGachaRefreshWait = false;
        }

        /// <summary>
        /// Redraws the gacha cost, every top slot and the visible list items, then the scroll lock.
        /// A slot whose data id is zero or less just hides its Assigned panel.
        /// </summary>
        public void Refresh ()
        {
            _gachaCostText.text = GameConst.Data.GetAdviserGachaPoint (G.UserContext.User.AdviserGachaOpenCount).ToString ();

            for (int i = 0; i < GameConst.AssignAdviserCount; i++) {
                var adviserSlot = _adviserSlots [i];
                var dataId = G.UserContext.GetAdviser (i);

                adviserSlot.AssignedTf.gameObject.SetActive (dataId > 0);
                if (dataId <= 0)
                    continue;

                var assignedData = TownPeopleData.Table.TryGet (dataId);
                var adviserStat = G.UserContext.GetAdviserStat (dataId);

                adviserSlot.BackgroundImage.sprite = G.ResourceManager.Load<Sprite> (string.Format ("Texture/Ui/Adviser_{0}", adviserStat.GradeType));
                adviserSlot.NameText.Text = assignedData.Name;

                adviserSlot.AdviserImage.sprite = G.ResourceManager.Load<Sprite> (assignedData.ImagePath);

                List<int> inGradeBuffIds = assignedData.GetBuffsByGradeType (adviserStat.GradeType);
                // Three buff positions. Position j is live if the current grade has more than j
                // buffs. Otherwise it previews the next grade's buff as a locked "_off" icon at
                // level 1. Position 1 looks at Uncommon, positions 0 and 2 at Rare. Example: one
                // buff in the current grade makes j=0 live, while j=1 shows Locked only if
                // Uncommon has at least two buffs.
                for (int j = 0; j < 3; j++) {
                    var isActive = j < inGradeBuffIds.Count;
                    adviserSlot.AdviserGroupIcons [j].gameObject.SetActive (isActive);
                    if (isActive) {
                        var buildingGroupImg = G.ResourceManager.Load<Sprite> (assignedData.GetBuildingGroupImagePath (adviserStat.GradeType, adviserStat.Level, j));
                        adviserSlot.AdviserGroupIcons [j].sprite = buildingGroupImg;

                        adviserSlot.AdviserAbilityGroups [j].GroupIcon.sprite = buildingGroupImg;
                        adviserSlot.AdviserAbilityGroups [j].AbilityText.text = assignedData.GetAdviserAbilityValueText (adviserStat.GradeType, adviserStat.Level, j);
                    } else {
                        var nextStep = j == 1 ? TownPeopleGradeType.Uncommon : TownPeopleGradeType.Rare;
                        var nextBuffIds = assignedData.GetBuffsByGradeType(nextStep);
                        // empty, next will appear
                        if (j < nextBuffIds.Count) {
                            var buildingGroupImg = assignedData.GetBuildingGroupImagePath(nextStep, 1, j) + "_off";
                            adviserSlot.AdviserAbilityGroups[j].GroupIcon.sprite =
                                G.ResourceManager.Load<Sprite>(buildingGroupImg);

                            adviserSlot.AdviserAbilityGroups[j].AbilityText.text =
                                StringBagHelper.Translate("#sb(Locked)");
                        }
                    }
                }

                adviserSlot.LevelText.text = string.Format ("LV.{0}", adviserStat.Level);
            }

            // List items are set up after the slots, so both read the same user state.
            _pooledScrollRect.Refresh ();
            UpdateScrollEnabled ();
        }

        void UpdateScrollEnabled ()
        {
            // Scrolling is locked only when one of the two tutorial steps is current and a
            // tutorial has started.
            _scrollRect.IsScrollEnabled = !IsOnTutorial || !G.MainContext.IsTutorialStarted ();
        }

        /// <summary>
        /// The selected slot shows the retire icon in AssignAndRetire and the change icon
        /// otherwise. Every other slot shows change if filled and assign if empty. With
        /// AssignSlotIndex -1, no slot counts as selected.
        /// </summary>
        public void UpdateChangeButtonImage ()
        {
            foreach (var adviserSlot in _adviserSlots) {
                if (adviserSlot.SlotIndex == AssignSlotIndex) {
                    adviserSlot.ChangeImageGo.SetActive (AssignState != State.AssignAndRetire);
                    adviserSlot.RetireImageGo.SetActive (AssignState == State.AssignAndRetire);
                    adviserSlot.AssignImageGo.SetActive (false);
                } else {
                    var hasAssigned = G.UserContext.GetAdviser (adviserSlot.SlotIndex) > 0;
                    adviserSlot.ChangeImageGo.SetActive (hasAssigned);
                    adviserSlot.RetireImageGo.SetActive (false);
                    adviserSlot.AssignImageGo.SetActive (!hasAssigned);
                }
            }
        }

        /// <summary>
        /// Public so slots and list items can run the request as a coroutine on this dialog.
        /// </summary>
        public void InvokeProcessAssignAdviser (int slotIndex, int peopleDataId)
        {
            StartCoroutine (ProcessAssignAdviser (slotIndex, peopleDataId));
        }

        /// <summary>
        /// Failures show the result code; on success the UI updates through the
        /// GeAssignAdviserChanged event rather than here.
        /// </summary>
        IEnumerator ProcessAssignAdviser (int slotIndex, int peopleDataId)
        {
            UiManager.ShowWaitDialog ();
            var t = G.User.AssignAdviser (slotIndex, peopleDataId);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog ();

            if (t.Exception != null) {
                var re = t.Exception as ResultException;
                if (re != null) {
                    yield return IfMsgBox.ShowMsgBox (re.ResultCode, null, UiManager.ModalOption.None).WaitForHide ();
                }
            }
        }

        /// <summary>
        /// Same request pattern as ProcessAssignAdviser, with RetireAdviser.
        /// </summary>
        IEnumerator ProcessRetireAdviser (int slotIndex)
        {
            UiManager.ShowWaitDialog ();
            var t = G.User.RetireAdviser (slotIndex);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog ();

            if (t.Exception != null) {
                var re = t.Exception as ResultException;
                if (re != null) {
                    yield return IfMsgBox.ShowMsgBox (re.ResultCode, null, UiManager.ModalOption.None).WaitForHide ();
                }
                yield break;
            }
        }

        /// <summary>
        /// Scans only the children currently under the scroll content for an IfAdviserDialogItem
        /// with this DataId. Returns null when none matches.
        /// </summary>
        public RectTransform GetAdviserItemRt (int dataId)
        {
            foreach (RectTransform itemRt in _scrollRect.content) {
                var item = itemRt.GetComponent<IfAdviserDialogItem> ();
                if (item != null) {
                    if (item.DataId == dataId) {
                        return itemRt;
                    }
                }
            }
            return null;
        }

        public RectTransform GetGachaButtonRt ()
        {
            return _scrollRect.content.Find ("AssignedAndGacha/GachaButton").GetComponent<RectTransform> ();
        }
    }
}
