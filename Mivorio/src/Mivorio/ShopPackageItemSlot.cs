using DG.Tweening;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// One item of a shop package, shown in an instantiated "Prefab/Ui/ShopDetailDialogPackageItem":
    /// its icon, its name for a blueprint, an adviser or a town, and its count.
    /// </summary>
    public class ShopPackageItemSlot
    {
        public enum ItemType
        {
            Gem,
            Point,
            BasicTicket,
            SpecialTicket,
            Blueprint,
            Adviser,
            Town,
        }

        /// <summary>
        /// DataId is 0 for the currencies and tickets, whose type says what they are.
        /// </summary>
        public class Data
        {
            public ItemType Type { get; set; }
            public int DataId { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// How long the reveal of a blueprint or an adviser takes.
        /// </summary>
        private const float GachaTime = 1f;

        public Transform Tf { get; set; }
        public Data SlotData { get; set; }

        public void Show()
        {
            string iconPath;
            string name = string.Empty;
            switch (SlotData.Type)
            {
                case ItemType.Gem:
                    iconPath = "Texture/Ui/IC_jewel";
                    break;
                case ItemType.Point:
                    iconPath = "Texture/Ui/IC_Heart";
                    break;
                case ItemType.BasicTicket:
                    iconPath = "Texture/Ui/IconBasicTicket";
                    break;
                case ItemType.SpecialTicket:
                    iconPath = "Texture/Ui/IconSpecialTicket";
                    break;
                case ItemType.Blueprint:
                    {
                        var buildingData = TownBuildingData.Table.TryGet(SlotData.DataId);
                        iconPath = buildingData.GetImagePath(0);
                        name = buildingData.Name;
                    }
                    break;
                case ItemType.Adviser:
                    {
                        var peopleData = TownPeopleData.Table.TryGet(SlotData.DataId);
                        iconPath = peopleData.ImagePath;
                        name = peopleData.Name;
                    }
                    break;
                default:
                    {
                        var townData = TownData.Table.TryGet(SlotData.DataId);
                        iconPath = string.Format("Texture/MapThumbnail/{0}", townData.GroundDataId);
                        name = townData.Name;
                    }
                    break;
            }

            Tf.Find("Image").GetComponent<Image>().sprite = G.ResourceManager.Load<Sprite>(iconPath);
            Tf.Find("NameText").GetComponent<TextLocalizer>().Text = name;
            Tf.Find("CountText").GetComponent<Text>().text = string.Format("x{0}", SlotData.Count);
        }

        /// <summary>
        /// Starts the reveal of a blueprint or an adviser and gives its length in seconds; other
        /// items have none and give 0.
        /// </summary>
        public float ShowGacha()
        {
            if (SlotData.Type != ItemType.Blueprint && SlotData.Type != ItemType.Adviser)
            {
                return 0f;
            }

            Tf.DOKill(true);
            Tf.DOPunchScale(Vector3.one * 0.2f, GachaTime, 5);
            return GachaTime;
        }

        /// <summary>
        /// Forwarded from the dialog's OnEnable: the slot is drawn again.
        /// </summary>
        public void OnEnable()
        {
            Show();
        }
    }
}
