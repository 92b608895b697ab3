using System.Collections.Generic;
using Domain;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// One town of the town list in IfTownManagementDialog. Dragging it onto a route slot sets
    /// that slot to this town; the dialog draws the dragged picture and takes the drop.
    /// </summary>
    public class IfTownManagementDialogItem : PooledScrollRectElement, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private Image _groundImage;
        private TextLocalizer _nameText;
        private IfTownManagementDialog _parent;

        public int TownDataId { get; private set; }

        void Awake()
        {
            _groundImage = transform.Find("FrameMask/GroundImage").GetComponent<Image>();
            _nameText = transform.Find("NameText").GetComponent<TextLocalizer>();
        }

        protected override void Setup(List<int> dataList, object parent)
        {
            _parent = parent as IfTownManagementDialog;
            TownDataId = dataList[Placement];

            var townData = TownData.Table.TryGet(TownDataId);
            _groundImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MapThumbnail/{0}", townData.GroundDataId));
            _nameText.Text = townData.Name;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Routes can be planned only from the unlock chapter on, as the dialog's slots tell.
            if (G.UserContext.User.Chapter < GameConst.Data.TownRouteChangeableChapter)
                return;

            var townData = TownData.Table.TryGet(TownDataId);
            _parent.BeginDrag(townData.GroundDataId);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_parent.IsListItemDragging)
                return;

            _parent.SetDragPos(G.UiManager.GuiCamera.ScreenToWorldPoint(eventData.position));
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_parent.IsListItemDragging)
                return;

            _parent.EndDrag();
        }
    }
}
