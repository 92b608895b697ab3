/*
 * Runs the town route planning dialog, where a ring of four route slots shows the upcoming towns
 * and a scrollable list offers towns that can be placed on it. Awake finds the UI pieces and wires
 * each slot's drop and drag callbacks to a nested TownSlot object. OnShow builds the list and
 * gates editing by chapter, and Refresh redraws the slots from the user's town routes. A drag,
 * from a list item or from a slot, goes BeginDrag, then SetDragPos, then EndDrag. Dropping on a
 * slot starts a coroutine that asks the server to set or swap a route and shows a message box on a
 * result error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Akka.Interfaced;
using Domain;
using EventSystems = UnityEngine.EventSystems;

namespace Mivorio
{
    public class IfTownManagementDialog : UiDialog
    {
        /// <summary>
        /// 이동 목적지 슬롯의 수
        /// </summary>
        public const int TownSlotCount = 4;

        /// <summary>
        /// 다이얼로그로 열 타운의 Template ID
        /// </summary>
        public int OpenInfoTownDataId { get; set; }

        /// <summary>
        /// One entry per route index 0 to 3, filled in Awake; a slot's array position equals its
        /// Index.
        /// </summary>
        private TownSlot[] _townSlots = new TownSlot[TownSlotCount];
        public IfTownManagementDialogItem ChildItem;
        private GameObject _townPlanBgGo;
        private TextLocalizer _messageText;
        private GameObject _townSlotsGo;
        private GameObject _nowGo;
        private Transform _detailHelpTf;
        private Image _detailHelpImage;
        private ScrollRect _scrollRect;
        private PooledScrollRect _pooledScrollRect;
        private TableLayoutGroup _tableLayoutGroup;
        private Image _blindImage;
        /// <summary>
        /// Set only for drags that start from the list (BeginDrag with a negative index); while it
        /// is true the slot drag handlers return early, so the two kinds of drag never run at once.
        /// </summary>
        private bool _isListItemDragging;
        /// <summary>
        /// 리스트 아이템을 드래그하는 중인가?
        /// </summary>
        public bool IsListItemDragging
        {
            get
            {
                return _isListItemDragging;
            }
        }
        private RectTransform _draggingItemRt;
        private Image _draggingItemGroundImage;
        private Transform _bg1Tf;
        private Transform _bg2Tf;
        private List<int> _townSortedDataIds;
        /// <summary>
        /// Set through SetRefreshReactivate and consumed in OnEnable, so a dialog that was inactive
        /// when data changed redraws once it is enabled again.
        /// </summary>
        private bool _refreshReactivate;
        
        public override UiDialogAnchor ShowAndHideAnchor
        {
            get
            {
                return UiDialogAnchor.Left;
            }
        }

        private void Awake()
        {
            // All lookups below use fixed child paths, so renaming anything in the prefab breaks
            // Awake.
            var dlgTf = transform.Find("Dialog");

            ((UnityEngine.Events.UnityEvent)dlgTf.Find("CloseButton").GetComponent<Button>().onClick).AddListener(OnDialogCloseButtonClick);

            _townPlanBgGo = dlgTf.Find("TownPlan/Bg").gameObject;
            _messageText = dlgTf.Find("TownPlan/MessageText").GetComponent<TextLocalizer>();
            _townSlotsGo = dlgTf.Find("TownPlan/TownSlots").gameObject;
            _nowGo = _townSlotsGo.transform.Find("Now").gameObject;

            // 타운 슬롯 세팅
            for (int t = 0; t < TownSlotCount; ++t)
            {
                // Slot objects must be named TownSlot0 to TownSlot3; TownSlot.OnPointerEnter and
                // OnDrop later read the index back from the ninth character of that name.
                var townSlotTf = _townSlotsGo.transform.Find(string.Format("TownSlot{0}", t));
                var townSlot = new TownSlot(t, this);

                townSlot.Tf = townSlotTf;
                townSlot.GroundImage = townSlotTf.Find("FrameMask/GroundImage").GetComponent<Image>();
                townSlot.DroppableImage = townSlotTf.Find("FrameMask/DroppableImage").GetComponent<Image>();
                townSlot.FrameGo = townSlotTf.Find("Frame").gameObject;
                townSlot.ChapterText = townSlotTf.Find("ChapterText").GetComponent<Text>();

                var dropZone = townSlotTf.GetComponent<DropZone>();
                dropZone.OnPointerEnterEvent = townSlot.OnPointerEnter;
                dropZone.OnPointerExitEvent = townSlot.OnPointerExit;
                dropZone.OnDropEvent = townSlot.OnDrop;

                var draggable = townSlotTf.GetComponent<Draggable>();
                draggable.OnBeginDragEvent = townSlot.OnBeginDrag;
                draggable.OnDragEvent = townSlot.OnDrag;
                draggable.OnEndDragEvent = townSlot.OnEndDrag;

                _townSlots[t] = townSlot;
            }

            _detailHelpTf = dlgTf.Find("TownPlan/Detail/Help");
            var detailButton = dlgTf.Find("TownPlan/Detail/Button").GetComponent<Button>();
            ((UnityEngine.Events.UnityEvent)detailButton.onClick).AddListener(OnDetailButtonClick);
            _detailHelpImage = detailButton.GetComponent<Image>();

            _scrollRect = dlgTf.Find("TownList").GetComponent<ScrollRect>();
            _tableLayoutGroup = _scrollRect.content.GetComponent<TableLayoutGroup>();
            _blindImage = _scrollRect.transform.Find("BlindImage").GetComponent<Image>();

            _draggingItemRt = dlgTf.Find("DraggingItem").GetComponent<RectTransform>();
            _draggingItemGroundImage = _draggingItemRt.Find("FrameMask/GroundImage").GetComponent<Image>();

            // 배경
            _bg1Tf = transform.Find("Bg1");
            _bg2Tf = transform.Find("Bg2");
        }

        public override void OnShow(object param)
        {
            // Towns flagged IsHideUI are left out, and the rest are ordered by UIOrder ascending;
            // only their ids go to the pooled list.
            var townDatas = TownData.Table.Values.Where(d => !d.IsHideUI).ToList();
            townDatas.Sort((d0, d1) => d0.UIOrder.CompareTo(d1.UIOrder));
            _townSortedDataIds = townDatas.ConvertAll(d => d.Id);

            _pooledScrollRect = new PooledScrollRect(this, _scrollRect, _tableLayoutGroup);
            _pooledScrollRect.ListData = _townSortedDataIds;
            // Element size comes from the first column height of the table layout, so every list
            // row is taken to be that tall.
            _pooledScrollRect.ElementSize = _tableLayoutGroup.ColumnHeights[0];
            _pooledScrollRect.Spacing = _tableLayoutGroup.RowSpacing;
            _pooledScrollRect.Template = ChildItem;
            _pooledScrollRect.Setup();

            // Below the configured chapter, the plan background and slots are hidden and a message
            // naming the required chapter is shown instead; the slot drag handlers apply the same
            // check.
            bool changeable = G.UserContext.User.Chapter >= GameConst.Data.TownRouteChangeableChapter;
            _townPlanBgGo.SetActive(changeable);
            _messageText.gameObject.SetActive(!changeable);
            if (!changeable)
                _messageText.Text = StringBagHelper.Translate("PlanChangeableChapter_d", GameConst.Data.TownRouteChangeableChapter);
            _townSlotsGo.SetActive(changeable);

            // 배경
            _bg1Tf.localScale = Vector3.zero;
            _bg2Tf.localScale = Vector3.zero;
            // Both backgrounds start at scale zero and grow to full size over 0.5 s after a 0.2 s
            // delay; OutBack makes them overshoot slightly before settling.
            _bg1Tf.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f);
            _bg2Tf.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack).SetDelay(0.2f);

            // Refresh with no argument redraws all four slots; it needs _pooledScrollRect, which
            // is created just above.
            Refresh();

            G.PelvarelEsManager.DoShowAnnouncement("planlaunch");
        }

        public override void OnHide()
        {
            // The drag pulse and shake tweens loop forever, so they are killed here or they would
            // keep running on a hidden dialog; killing a slot pulse also resets its scale through
            // its OnKill callback.
            foreach (var townSlot in _townSlots)
            {
                if (DOTween.IsTweening(townSlot.Tf))
                    townSlot.Tf.DOKill();
            }

            if (DOTween.IsTweening(_draggingItemRt))
                _draggingItemRt.DOKill();
        }

        private void OnEnable()
        {
            // The handler is registered only while the object is enabled and removed in OnDisable,
            // so route changes that arrive while disabled are missed; SetRefreshReactivate covers
            // that gap.
            G.GameEventSystem.RegisterHandler(typeof(GeTownRouteChanged), OnGeTownRouteChanged);

            if (_refreshReactivate)
            {
                _refreshReactivate = false;
                Refresh();
            }
        }

        private void OnDisable()
        {
            G.GameEventSystem.UnregisterHandler(typeof(GeTownRouteChanged), OnGeTownRouteChanged);
        }

        private void OnGeTownRouteChanged(IGameEvent arg)
        {
            var e = arg as GeTownRouteChanged;
            // Redraws only the slot whose route changed, plus the list.
            Refresh(e.Index);
        }

        private void OnDetailButtonClick()
        {
            // Toggles the help panel; the button turns a yellow-orange tint while the help is
            // shown and returns to white when it is hidden, both over 0.5 s.
            if (TweenHelper.IsShow(_detailHelpTf))
            {
                TweenHelper.PlayHide(_detailHelpTf);
                _detailHelpImage.DOColor(Color.white, 0.5f);
            }
            else
            {
                TweenHelper.PlayShow(_detailHelpTf);
                _detailHelpImage.DOColor(new Color(1f, 0.8f, 0f), 0.5f);
            }
        }

        /// <summary>
        /// 0~3까지 타운 경로 중 하나를 변경할 때 경로 슬롯 이미지를 업데이트한다.
        /// </summary>
        public void Refresh(int index = -1)
        {
            // 플레이 타운 정보
            var playTownDataId = G.UserContext.PlayTown.DataId;
            // 플레이 타운 방향 인덱스
            var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);

            // With the default index of -1 the loop covers 0 to 3; any other value redraws just
            // that one slot, so it must be in 0 to 3.
            var si = index < 0 ? 0 : index;
            var ei = index < 0 ? (TownSlotCount - 1) : index;
            for (var i = si; i <= ei; ++i)
            {
                var txtSlot = _townSlots[i];
                var townDataId = G.UserContext.TownRoutes[i].TownDataId;
                var townData = TownData.Table.TryGet(townDataId);
                // The thumbnail is loaded by the town's ground data id, the same path BeginDrag
                // uses for the dragged item.
                txtSlot.GroundImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MapThumbnail/{0}", townData.GroundDataId));

                // 플레이 타운에서 경로 방향 인덱스 건수..
                int chapter = G.UserContext.User.Chapter + (i < playTownRouteIndex ? TownSlotCount - (playTownRouteIndex - i) : i - playTownRouteIndex);
                txtSlot.ChapterText.text = string.Format("# {0}", chapter); 

                // The frame is hidden on the play town's slot, which gets the "Now" marker
                // instead.
                txtSlot.FrameGo.SetActive(i != playTownRouteIndex);
                if (i == playTownRouteIndex)
                {
                    _nowGo.SetActive(true);
                    // The marker is moved under the slot with worldPositionStays false, so it
                    // keeps its local layout; it is then turned −90° per index (index 1 → −90°,
                    // index 3 → −270°) to line up with that slot's place on the ring.
                    _nowGo.transform.SetParent(txtSlot.Tf, false);
                    _nowGo.transform.localRotation = Quaternion.AngleAxis(-90 * i, Vector3.forward);
                }
            }

            _pooledScrollRect.Refresh();            
        }

        /// <summary>
        /// A negative index means the drag came from the list and groundDataId is the dragged
        /// town's ground; a slot index means a slot is being dragged for a swap.
        /// </summary>
        public void BeginDrag(int groundDataId, int index = -1)
        {
            // The list stops scrolling so the drag gesture does not also scroll it.
            _scrollRect.enabled = false;

            foreach (var slot in _townSlots)
            {
                var droppable = false;
                if (index < 0)
                {
                    var playTownDataId = G.UserContext.PlayTown.DataId;
                    var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);
                    // A list item may not go on the play town's slot; it also may not go anywhere
                    // if the given id already matches a route's TownDataId.
                    var alreadyUseGround = G.UserContext.TownRoutes.Values.Any(v => v.TownDataId == groundDataId);
                    droppable = slot.Index != playTownRouteIndex && !alreadyUseGround;
                }
                else
                {
                    var playTownDataId = G.UserContext.PlayTown.DataId;
                    var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);
                    // A swap is refused if either end is the play town's slot, or if source and
                    // target are the same slot.
                    droppable = index != playTownRouteIndex && slot.Index != playTownRouteIndex && index != slot.Index;
                }

                // Only refused slots get the overlay, tinted red below; accepted slots stay clear
                // and pulse instead.
                slot.DroppableImage.gameObject.SetActive(!droppable);

                // Completing and killing first ends a pulse left over from an earlier drag and
                // restores the slot's scale.
                slot.Tf.DOKill(true);
                if (droppable)
                {
                    // One cycle takes 1.9 s: a 1 s pause, two 0.2 s bumps to 1.1× and back with a
                    // 0.1 s gap. It repeats until killed, and OnKill puts the scale back to 1.
                    DOTween.Sequence().SetTarget(slot.Tf)
                        .AppendInterval(1.0f)
                        .Append(slot.Tf.DOScale(1.1f, 0.2f))
                        .Append(slot.Tf.DOScale(1.0f, 0.2f))
                        .AppendInterval(0.1f)
                        .Append(slot.Tf.DOScale(1.1f, 0.2f))
                        .Append(slot.Tf.DOScale(1.0f, 0.2f))
                        .SetLoops(-1)
                        .OnKill(() => slot.Tf.localScale = Vector3.one);
                }
                else
                {
                    slot.DroppableImage.color = new Color(1, 0, 0, 0.25f);
                }
            }

            if (index < 0)
                _isListItemDragging = true;

            // The floating copy under the pointer shows the dragged ground's thumbnail; SetDragPos
            // moves it.
            _draggingItemGroundImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MapThumbnail/{0}", groundDataId));
            _draggingItemRt.gameObject.SetActive(true);
            TweenHelper.PlayShow(_draggingItemRt);
        }

        public void SetDragPos(Vector2 pos)
        {
            // Z is fixed at 1 regardless of the input, which only carries x and y.
            _draggingItemRt.position = new Vector3(pos.x, pos.y, 1f);
        }

        public void EndDrag()
        {
            // Undoes BeginDrag: clears the list-drag flag, re-enables scrolling, stops every slot
            // pulse and hides all slot overlays.
            _isListItemDragging = false;
            _scrollRect.enabled = true;

            foreach (var slot in _townSlots)
            {
                slot.Tf.DOKill(true);
                slot.DroppableImage.gameObject.SetActive(false);
            }

            // The dragging item is deactivated only after its hide tween finishes, so the hide
            // animation can play out.
            TweenHelper.PlayHide(_draggingItemRt).OnComplete(() => 
                _draggingItemRt.gameObject.SetActive(false));
        }

        public void PlayDragItemAnimation()
        {
            // Shakes the dragging item 10 units left and back twice, with the same 1.9 s cycle as
            // the slot pulse; the moves are relative, so each cycle ends where it began.
            DOTween.Sequence().SetTarget(_draggingItemRt)
                .AppendInterval(1.0f)
                .Append(_draggingItemRt.DOLocalMoveX(-10f, 0.2f).SetRelative())
                .Append(_draggingItemRt.DOLocalMoveX(10f, 0.2f).SetRelative())
                .AppendInterval(0.1f)
                .Append(_draggingItemRt.DOLocalMoveX(-10f, 0.2f).SetRelative())
                .Append(_draggingItemRt.DOLocalMoveX(10f, 0.2f).SetRelative())
                .SetLoops(-1);            
        }

        public void StopDragItemAnimation()
        {
            // Completing before killing applies the remaining relative moves, so the item ends at
            // its starting offset.
            _draggingItemRt.DOKill(true);
        }

        public void PlayBlindFade(float endValue, float duration)
        {
            // Fades the list's blind overlay to the given alpha over the given seconds.
            _blindImage.DOFade(endValue, duration);
        }

        /// <summary>
        /// Shows a wait dialog around the server call; on failure a ResultException shows a message
        /// box for its result code and waits until it closes, while any other exception ends the
        /// coroutine silently. Nothing is redrawn here on success.
        /// </summary>
        IEnumerator ProcessSetTownRoute(int index, int townDataId)
        {
            UiManager.ShowWaitDialog();
            var t = G.User.SetTownRoute(index, townDataId);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog();

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }
        }

        /// <summary>
        /// Same flow as ProcessSetTownRoute but swaps the routes at the two indexes.
        /// </summary>
        IEnumerator ProcessSwapTownRoute(int index0, int index1)
        {
            UiManager.ShowWaitDialog();
            var t = G.User.SwapTownRoute(index0, index1);
            yield return t.WaitHandle;
            UiManager.HideWaitDialog();

            if (t.Exception != null)
            {
                var re = t.Exception as ResultException;
                if (re != null)
                    yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
                yield break;
            }
        }

        public void SetRefreshReactivate()
        {
            _refreshReactivate = true;
        }

        /// <summary>
        /// Holds one route slot's UI pieces and handles its drop-zone and drag callbacks, passing
        /// actual drag work to the parent dialog.
        /// </summary>
        private class TownSlot
        {
            public int Index { get; set; }
            public IfTownManagementDialog Parent { get; private set; }
            public Transform Tf { get; set; }
            public Image GroundImage { get; set; }
            public Image DroppableImage { get; set; }
            public GameObject FrameGo { get; set; }
            public Text ChapterText { get; set; }

            /// <summary>
            /// Set when the pointer enters with a drag this slot accepts; OnDrop acts only while it
            /// is true, and OnPointerExit or a drop clears it.
            /// </summary>
            private bool _isDroppable;

            public TownSlot(int index, IfTownManagementDialog parent)
            {
                Index = index;
                Parent = parent;
            }

            public void OnPointerEnter(EventSystems.PointerEventData eventData)
            {
                // Nothing to show without an active drag, or before the route-changeable chapter.
                if (eventData.pointerDrag == null)
                    return;

                if (G.UserContext.User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                    return;

                // The dragged object is a list item: the same rules as BeginDrag apply, with the
                // overlay shown green when accepted and red when refused.
                var item = eventData.pointerDrag.GetComponent<IfTownManagementDialogItem>();
                if (item != null)
                {
                    // 플레이 타운 정보
                    var playTownDataId = G.UserContext.PlayTown.DataId;
                    // 플레이 타운 방향 인덱스
                    var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);

                    var alreadyUseGround = G.UserContext.TownRoutes.Values.Any(v => v.TownDataId == item.TownDataId);
                    _isDroppable = Index != playTownRouteIndex && !alreadyUseGround;
                    DroppableImage.gameObject.SetActive(true);
                    DroppableImage.color = _isDroppable ? new Color(0f, 1f, 0f, 0.25f) : new Color(1, 0, 0, 0.25f);
                }

                // The dragged object is another slot, recognised by its name prefix. The slot
                // index is the one character at position 8, right after the 8-letter "TownSlot",
                // so "TownSlot2" gives 2.
                if (eventData.pointerDrag.name.StartsWith("TownSlot") && Parent.IsListItemDragging == false)
                {
                    // 플레이 타운 정보
                    var playTownDataId = G.UserContext.PlayTown.DataId;
                    // 플레이 타운 방향 인덱스
                    var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);

                    var dragIndex = int.Parse(eventData.pointerDrag.name.Substring(8, 1));

                    _isDroppable = dragIndex != playTownRouteIndex && Index != playTownRouteIndex && dragIndex != Index;
                    // A drag from the play town's slot cannot start, so no tint is shown for it.
                    if (dragIndex != playTownRouteIndex)
                    {
                        DroppableImage.gameObject.SetActive(true);
                        DroppableImage.color = _isDroppable ? new Color(0f, 1f, 0f, 0.25f) : new Color(1, 0, 0, 0.25f);
                    }
                }
            }

            public void OnPointerExit(EventSystems.PointerEventData eventData)
            {
                // Only an accepted slot hides its overlay on exit; a red refusal overlay stays
                // until EndDrag hides every overlay.
                if (_isDroppable)
                {
                    _isDroppable = false;
                    DroppableImage.gameObject.SetActive(false);
                }
            }

            public void OnDrop(EventSystems.PointerEventData eventData)
            {
                if (_isDroppable == false || eventData.pointerDrag == null)
                    return;

                var item = eventData.pointerDrag.GetComponent<IfTownManagementDialogItem>();
                if (item != null)
                {
                    // Places the list item's town on this slot's route index; the coroutine runs
                    // on the parent because this class is not a MonoBehaviour.
                    Parent.StartCoroutine(Parent.ProcessSetTownRoute(Index, item.TownDataId));

                    DroppableImage.gameObject.SetActive(false);
                }

                if (eventData.pointerDrag.name.StartsWith("TownSlot") && Parent.IsListItemDragging == false)
                {
                    var dragIndex = int.Parse(eventData.pointerDrag.name.Substring(8, 1));
                    // Swaps the dragged slot's route with this one, the dragged slot passed first.
                    Parent.StartCoroutine(Parent.ProcessSwapTownRoute(dragIndex, Index));

                    DroppableImage.gameObject.SetActive(false);
                }

                _isDroppable = false;
            }

            /// <summary>
            /// A slot cannot be dragged during a list drag, when it holds the play town, or before
            /// the route-changeable chapter; otherwise the drag starts with this slot's index so
            /// the parent applies the swap rules.
            /// </summary>
            public void OnBeginDrag(EventSystems.PointerEventData eventData)
            {
                if (Parent.IsListItemDragging)
                    return;

                // 플레이 타운 정보
                var playTownDataId = G.UserContext.PlayTown.DataId;
                // 플레이 타운 방향 인덱스
                var playTownRouteIndex = G.UserContext.GetTownRouteIndex(playTownDataId);
                if (Index == playTownRouteIndex)
                    return;

                if (G.UserContext.User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                    return;

                var townDataId = G.UserContext.TownRoutes[Index].TownDataId;
                var townData = TownData.Table.TryGet(townDataId);
                Parent.BeginDrag(townData.GroundDataId, Index);
            }

            public void OnDrag(EventSystems.PointerEventData eventData)
            {
                if (Parent.IsListItemDragging)
                    return;

                // Pointer screen coordinates are turned into world space by the GUI camera before
                // the dragging item is placed there.
                Parent.SetDragPos(G.UiManager.GuiCamera.ScreenToWorldPoint(eventData.position));
            }

            public void OnEndDrag(EventSystems.PointerEventData eventData)
            {
                if (Parent.IsListItemDragging)
                    return;

                // Skipped during a list drag, so a slot drag end never finishes a list drag.
                Parent.EndDrag();
            }            
        }
    }
}
