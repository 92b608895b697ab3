/*
 * One reusable row of the adviser list, bound once in Awake and rebound by Setup each time the
 * pooled scroll rect places it on a different adviser id. An adviser the user does not own shows a
 * lock and a "not found" message, and gets no assign or flip actions. An owned adviser shows its
 * grade background, buffs and level. Its assign button writes into the parent IfAdviserDialog's
 * selection or starts an assign request there. Button listeners are cleared on every Setup so a
 * reused row never keeps the previous adviser's actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfAdviserDialogItem : PooledScrollRectElement
    {
        int _dataId;
        Image _backgroundImage;
        TextLocalizer _nameText;
        Transform _adviserImageTf;
        Image _adviserImage;
        Transform _adviserStatTf;
        /// <summary>
        /// Setup indexes positions 0 to 2, so the GroupIcons child needs at least three images.
        /// </summary>
        public readonly List<Image> _adviserGroupIcons = new List<Image>();
        readonly List<AdviserStatAbility> _adviserAbilityGroups = new List<AdviserStatAbility> ();
        Button _flipButton;
        Text _levelText;
        Button _assignButton;
        GameObject _selectedGo;
        Transform _lockTf;
        TextLocalizer _messageText;

        public int DataId {
            get { return _dataId; }
        }

        void Awake ()
        {
            _backgroundImage = transform.Find ("Background").GetComponent<Image> ();
            _nameText = transform.Find ("NameText").GetComponent<TextLocalizer> ();
            _adviserImageTf = transform.Find ("AdviserImage");
            _adviserImage = _adviserImageTf.Find ("Image").GetComponent<Image> ();
            var groupIcons = _adviserImageTf.Find ("GroupIcons");
            foreach (Transform gi in groupIcons) {
                _adviserGroupIcons.Add (gi.GetComponent<Image> ());
            }
            _adviserStatTf = transform.Find ("AdviserStat");
            foreach (Transform asg in _adviserStatTf) {
                _adviserAbilityGroups.Add (new AdviserStatAbility () {
                    Go = asg.gameObject,
                    GroupIcon = asg.GetComponent<Image> (),
                    AbilityText = asg.GetComponentInChildren<Text> (),
                });
            }
            _flipButton = transform.Find ("FlipButton").GetComponent<Button> ();
            _levelText = transform.Find ("LevelText").GetComponent<Text> ();
            _assignButton = transform.Find ("Assign/AssignButton").GetComponent<Button> ();
            _selectedGo = transform.Find ("Selected").gameObject;
            _lockTf = transform.Find ("Lock");
            _messageText = transform.Find ("MessageText").GetComponent<TextLocalizer> ();
        }

        /// <summary>
        /// The parent is the IfAdviserDialog, and Placement picks this row's id from the list built
        /// in IfAdviserDialog.OnShow. A null stat means the adviser is not owned.
        /// </summary>
        protected override void Setup (List<int> dataList, object parent)
        {
            var adviserDialog = parent as IfAdviserDialog;
            _dataId = dataList [Placement];

            var data = TownPeopleData.Table.TryGet (_dataId);
            var stat = G.UserContext.GetAdviserStat (_dataId);
            var hasStat = stat != null;

            // An unowned adviser uses the grade 0 background and a level of 1.
            var adviserType = hasStat ? stat.GradeType : 0;
            var adviserStatLevel = hasStat ? stat.Level : 1;

            _backgroundImage.sprite = G.ResourceManager.Load<Sprite> (string.Format ("Texture/Ui/Adviser_{0}", adviserType));
            _nameText.Text = data.Name;

            _adviserImage.sprite = G.ResourceManager.Load<Sprite> (data.ImagePath);
            // Always returns to the image face, so a flip left on a previous adviser does not
            // carry over to this one.
            _adviserImageTf.gameObject.SetActive (true);
            _adviserStatTf.gameObject.SetActive (false);

            _levelText.gameObject.SetActive (hasStat);
            _assignButton.gameObject.SetActive (hasStat);

            _selectedGo.SetActive (G.UserContext.IsAssignedAdviser (_dataId));
            _lockTf.gameObject.SetActive (!hasStat);
            _messageText.gameObject.SetActive (!hasStat);

            // Removal comes before adding because the same row is rebound many times. Without it,
            // one click would fire the actions of every adviser it ever showed.
            _assignButton.onClick.RemoveAllListeners ();
            _flipButton.onClick.RemoveAllListeners ();

            if (hasStat) {
                List<int> inGradeBuffIds = data.GetBuffsByGradeType (adviserType);
                // Same live and locked buff rule as IfAdviserDialog.Refresh: position 1 previews
                // Uncommon, positions 0 and 2 preview Rare.
                for (int i = 0; i < 3; i++) {
                    var isActive = i < inGradeBuffIds.Count;
                    _adviserGroupIcons [i].gameObject.SetActive (isActive);
                    if (isActive) {
                        var buildingGroupImg = G.ResourceManager.Load<Sprite> (data.GetBuildingGroupImagePath (adviserType, adviserStatLevel, i));
                        _adviserGroupIcons [i].sprite = buildingGroupImg;

                        _adviserAbilityGroups [i].GroupIcon.sprite = buildingGroupImg;
                        _adviserAbilityGroups [i].AbilityText.text = data.GetAdviserAbilityValueText (adviserType, adviserStatLevel, i);
                    } else {
                        var nextStep = i == 1 ? TownPeopleGradeType.Uncommon : TownPeopleGradeType.Rare;
                        var nextBuffIds = data.GetBuffsByGradeType(nextStep);
                        // empty, next will appear
                        if (i < nextBuffIds.Count) {
                            var buildingGroupImg = data.GetBuildingGroupImagePath(nextStep, 1, i) + "_off";
                            _adviserAbilityGroups[i].GroupIcon.sprite = G.ResourceManager.Load<Sprite>(buildingGroupImg);
                            _adviserAbilityGroups[i].AbilityText.text = StringBagHelper.Translate("#sb(Locked)");
                        }
                    }
                }

                _levelText.text = string.Format ("LV.{0}", adviserStatLevel);

                // When every slot is filled, a slot already selected for AssignAndRetire is
                // replaced at once. Otherwise this id is stored and the dialog waits for a slot
                // click. When some slot is empty, the request goes straight out with the current
                // AssignSlotIndex as it stands.
                _assignButton.onClick.AddListener (() => {
                    if (G.UserContext.IsAllAssignedAdviser ()) {
                        if (adviserDialog.AssignState == IfAdviserDialog.State.AssignAndRetire) {
                            adviserDialog.InvokeProcessAssignAdviser (adviserDialog.AssignSlotIndex, _dataId);
                        } else {
                            adviserDialog.AssignState = IfAdviserDialog.State.Assign;
                            adviserDialog.AssignPeopleDataId = _dataId;
                        }
                    } else {
                        adviserDialog.InvokeProcessAssignAdviser (adviserDialog.AssignSlotIndex, _dataId);
                    }
                });

                _flipButton.onClick.AddListener (() => {
                    if (_adviserImageTf.gameObject.activeSelf) {
                        TweenHelper.PlayFlipPanel(_adviserImageTf.gameObject, _adviserStatTf.gameObject, false, false);
                    } else {
                        TweenHelper.PlayFlipPanel(_adviserStatTf.gameObject, _adviserImageTf.gameObject, false, false);
                    }
                });
            } else {
                // Unowned rows hide every group icon, since there is no grade to show buffs for.
                _messageText.Text = "#sb(NotFoundYet)";
                foreach (var icon in _adviserGroupIcons) icon.gameObject.SetActive (false);
            }

            _selectedGo.SetActive(G.UserContext.IsAssignedAdviser(_dataId));
        }
    }
}
