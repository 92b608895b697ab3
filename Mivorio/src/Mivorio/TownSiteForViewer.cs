/*
 * Shows a town site in read-only form. Setup picks the active or inactive site icon and hides the
 * sign board and the canvas, so the site has no interaction. It then builds the stored building at
 * its grade through TownFactory when BuildingDataId resolves to building data. SiteIndex,
 * BuildingDataId and BuildingEvGrade must be set before Setup runs.
 */
using UnityEngine;
using Domain;

namespace Mivorio
{
    public class TownSiteForViewer : TownObject
    {
        private Domain.TownSiteData _townSiteData;
        private GameObject _siteGo;
        private SpriteRenderer _siteIconSprite;
        private GameObject _signBoardGo;
        private Canvas _canvas;

        public int SiteIndex { get; set; }
        public int BuildingDataId { get; set; }
        public int BuildingEvGrade { get; set; }

        protected override void Awake()
        {
            base.Awake();
            
            _siteGo = transform.Find("Site").gameObject;
            _siteIconSprite = _siteGo.transform.Find("Icon").GetComponent<SpriteRenderer>();
            _signBoardGo = transform.Find("SignBoard").gameObject;
            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
        }

        public override void Setup()
        {
            base.Setup();

            _townSiteData = Domain.TownSiteData.Table.TryGet(DataId);
            // Any non-zero BuildingDataId selects the active icon, even when the table has no row
            // for it.
            _siteIconSprite.sprite = G.ResourceManager.Load<Sprite>(BuildingDataId != 0 ? _townSiteData.ActiveIconPath : _townSiteData.InactiveIconPath);
            _signBoardGo.SetActive(false);
            _canvas.gameObject.SetActive(false);
            
            var buildingData = Domain.TownBuildingData.Table.TryGet(BuildingDataId);
            // The bare site is hidden and a building created only when the table lookup returns
            // data.
            if (buildingData != null)
            {
                _siteGo.SetActive(false);
                TownFactory.CreateBuildingForViewer(transform, BuildingDataId, BuildingEvGrade);
            }
        }
    }
}
