/*
 * Shows the adviser won from a gacha draw in a timed reveal run by the Play coroutine that OnShow
 * starts. Play hides the content and button roots, waits half a second, then records the UI
 * manager's modal count; Update compares against that count and closes the dialog once it changes,
 * and Hide sets it back to zero. Play loads the adviser's table data and the user's stat for it,
 * spins the back image, and fills the name, level, stat panel and up to three ability slots. For a
 * grade-up it first shows the previous grade at that grade's maximum level, squeezes the stat
 * panel shut, refills it with the current grade and opens it again with the upgrade badge pulsing.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Domain;

namespace Mivorio
{
    public class IfAdviserGachaDialog : UiDialog
    {
        /// <summary> 
        /// 컨텐츠 루트
        /// </summary>
        private Transform _contentTf;

        /// <summary> 
        /// 당첨 복주머니 뒷 배경 이미지
        /// </summary>
        private Image _adviserImageBack;

        /// <summary> 
        /// 당첨 복주머니 이미지
        /// </summary>
        private Image _adviserImage;

        private Image _newOrUpgradeImage;

        private Transform _statTf;
        private Image _statImage;
        private TextLocalizer _nameText;
        private Shadow _nameShadow;
        private Outline _nameOutline;
        private Text _levelText;
        private Shadow _levelShadow;
        private Outline _levelOutline;

        /// <summary>
        /// 버튼 루트
        /// </summary>
        private Transform _buttonRoot;

        /// <summary>
        /// Filled in Awake with one entry per child of "AdviserStat", in hierarchy order; Play
        /// indexes slots 0 to 2, so that node needs at least three children.
        /// </summary>
        private List<AdviserStatAbility> _adviserAbilityGroups = new List<AdviserStatAbility>();
        private GameObject _backgroundFx;
        /// <summary>
        /// Zero means "not recorded": it stays zero from OnShow until Play's first wait ends, and
        /// Hide returns it to zero.
        /// </summary>
        private int _modalCount;

        public Param ParamData { get; private set; }
        
        public class Param
        {
            public int DataId { get; set; }
            public bool IsNew { get; set; }
            public bool IsGradeUp { get; set; }
        }

        void Awake()
        {
            // 컨텐츠 루트.
            _contentTf = this.transform.Find("Content");
            Transform adviserTf = _contentTf.Find("Adviser");
            _adviserImageBack = adviserTf.Find("Back").GetComponent<Image>();
            _adviserImage = adviserTf.Find("Image").GetComponent<Image>();
            _newOrUpgradeImage = adviserTf.Find("NewOrUpgrade").GetComponent<Image>();
            _statTf = _contentTf.Find("Stat");
            _statImage = _statTf.GetComponent<Image>();
            _nameText = _statTf.Find("Name").GetComponent<TextLocalizer>();
            _nameShadow = _nameText.GetComponent<Shadow>();
            _nameOutline = _nameText.GetComponent<Outline>();
            _levelText = _statTf.Find("LevelText").GetComponent<Text>();
            _levelShadow = _levelText.GetComponent<Shadow>();
            _levelOutline = _levelText.GetComponent<Outline>();
            Transform adviserStat = _statTf.Find("AdviserStat");
            // Each child becomes a slot whose own Image is the building-group icon and whose first
            // child Text holds the ability value.
            foreach (Transform groupRoot in adviserStat)
            {
                _adviserAbilityGroups.Add(new AdviserStatAbility()
                {
                    Go = groupRoot.gameObject,
                    GroupIcon = groupRoot.GetComponent<Image>(),
                    AbilityText = groupRoot.GetComponentInChildren<Text>(),
                });
            }
            _buttonRoot = this.transform.Find("ButtonRoot");
            _buttonRoot.Find("OkButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);
        }

        public Color NormalFontShadowColor;
        public Color RareFontShadowColor;
        public Color LegendaryFontShadowColor;

        public override void OnShow(object param)
        {
            // Play reads ParamData.DataId, IsNew and IsGradeUp, so the argument must be a Param;
            // any other object makes the cast yield null.
            ParamData = param as Param;
            StartCoroutine(Play());
        }

        public override void Hide(object returnValue = default(object))
        {
            // modal count 초기화
            _modalCount = 0;
            base.Hide(returnValue);
        }

        /// <summary>
        /// Because _modalCount is zero until Play records it, no close can happen during the
        /// opening wait, and once Hide has reset it this check stops firing.
        /// </summary>
        private void Update()
        {
            // 모댈 카운트로 모든 케이스 필터링
            // 모댈 카운트 같으면 자기 자신, 다르면 다른 다이얼로그로 닫기
            if (_modalCount != 0 && _modalCount != G.UiManager.GetModalCount())
            {
                Hide();
            }
        }

        IEnumerator Play()
        {
            // Both roots are hidden first so that the later PlayShow calls reveal them in order:
            // content first, buttons last.
            TweenHelper.PlayHide(_buttonRoot, true);
            TweenHelper.PlayHide(_contentTf, true);
            yield return new WaitForSeconds(0.5f);
            // Recorded only after the wait, so the count includes this dialog itself and any
            // change afterwards means another dialog opened or this one closed.
            _modalCount = G.UiManager.GetModalCount();

            TownPeopleData peopleData = TownPeopleData.Table.TryGet(ParamData.DataId);
            UcAdviserStat adviserStat = G.UserContext.GetAdviserStat(ParamData.DataId);

            // Adds a full -360 degree turn every 4 seconds with linear easing; SetLoops(-1)
            // repeats it without end.
            _adviserImageBack.transform.DOLocalRotate(new Vector3(0, 0, -360), 4f, RotateMode.WorldAxisAdd).SetLoops(-1).SetEase(Ease.Linear);
            _adviserImage.sprite = G.ResourceManager.Load<Sprite>(peopleData.ImagePath);
            // A new adviser keeps the badge sprite it already has and wobbles it: after 0.5 s it
            // rotates to +20 then -20 degrees over 0.2 s each, and the sequence plays 6 times,
            // alternating direction each time (Yoyo).
            if (ParamData.IsNew)
            {
                var seq = DOTween.Sequence();
                seq.AppendInterval(0.5f);
                seq.Append(_newOrUpgradeImage.transform.DORotate(new Vector3(0, 0, 20), 0.2f));
                seq.Append(_newOrUpgradeImage.transform.DORotate(new Vector3(0, 0, -20), 0.2f));
                seq.SetLoops(6, LoopType.Yoyo);
            }
            else
            {
                if (ParamData.IsGradeUp)
                {
                    // For a grade-up the badge is switched to the upgrade sprite but kept hidden
                    // until the stat panel shows the new grade.
                    _newOrUpgradeImage.sprite = G.ResourceManager.Load<Sprite>("Texture/Ui/txt_Adviser_Upgrade");
                    _newOrUpgradeImage.SetNativeSize();
                    _newOrUpgradeImage.gameObject.SetActive(false);
                }
                else
                {
                    _newOrUpgradeImage.gameObject.SetActive(false);
                }
            }

            _nameText.Text = peopleData.Name;
            if (ParamData.IsGradeUp)
            {
                // The previous grade is the enum value one below the current grade, so this relies
                // on the grade enum being ordered.
                TownPeopleGradeType prevGrade = (TownPeopleGradeType)((int)adviserStat.GradeType - 1);
                _nameShadow.effectColor = GetFontShadowColor(prevGrade);
                _nameOutline.effectColor = GetFontShadowColor(prevGrade);
                _statImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/AdviserGacha_{0}", prevGrade));
                // The panel first shows the old grade at its maximum level, read from GameConst,
                // with that grade's colors and buffs.
                int prevMaxLevel = GameConst.Data.GetAdviserMaxLevelByGrade(prevGrade);
                _levelText.text = "LV." + string.Format("{0}", prevMaxLevel);
                _levelShadow.effectColor = GetFontShadowColor(prevGrade);
                _levelOutline.effectColor = GetFontShadowColor(prevGrade);
                List<int> prevBuffs = peopleData.GetBuffsByGradeType(prevGrade);
                // There are always three slots. Slots whose index is below the buff count are
                // filled, and the rest are hidden; for example, 2 buffs fill slots 0 and 1 and
                // hide slot 2.
                for (int i = 0; i < 3; ++i)
                {
                    bool isActive = (i < prevBuffs.Count);
                    _adviserAbilityGroups[i].Go.SetActive(isActive);

                    if (isActive)
                    {
                        _adviserAbilityGroups[i].GroupIcon.sprite = G.ResourceManager.Load<Sprite>(peopleData.GetBuildingGroupImagePath(prevGrade, prevMaxLevel, i));
                        _adviserAbilityGroups[i].AbilityText.text = peopleData.GetAdviserAbilityValueText(prevGrade, prevMaxLevel, i);
                    }
                }

                G.SoundManager.PlaySfx("Sound/Sfx/GachaOpen1");
                // Waits for the content to appear. Then, after a 1 s delay, the stat panel's X
                // scale is squeezed to 0 over 0.5 s, so the swap to the new grade below happens
                // while the panel is invisible.
                yield return TweenHelper.PlayShow(_contentTf, false).WaitForCompletion();
                yield return _statTf.DOScaleX(0f, 0.5f).SetDelay(1f).SetEase(Ease.OutQuint).WaitForCompletion();
            }
            // Both paths reach this point. Without a grade-up the content is still hidden here, so
            // these values are the first ones shown.
            _nameShadow.effectColor = GetFontShadowColor(adviserStat.GradeType);
            _nameOutline.effectColor = GetFontShadowColor(adviserStat.GradeType);
            _statImage.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/Ui/AdviserGacha_{0}", adviserStat.GradeType));
            _levelText.text = "LV." + string.Format("{0}", adviserStat.Level);
            _levelShadow.effectColor = GetFontShadowColor(adviserStat.GradeType);
            _levelOutline.effectColor = GetFontShadowColor(adviserStat.GradeType);
            List<int> buffs = peopleData.GetBuffsByGradeType(adviserStat.GradeType);
            for (int i = 0; i < 3; ++i)
            {
                bool isActive = (i < buffs.Count);
                _adviserAbilityGroups[i].Go.SetActive(isActive);

                if (isActive)
                {
                    _adviserAbilityGroups[i].GroupIcon.sprite = G.ResourceManager.Load<Sprite>(peopleData.GetBuildingGroupImagePath(adviserStat.GradeType, adviserStat.Level, i));
                    _adviserAbilityGroups[i].AbilityText.text = peopleData.GetAdviserAbilityValueText(adviserStat.GradeType, adviserStat.Level, i);
                }
            }

            // A grade-up shows the badge and pulses it between scale 1.2 and 1 in 4 alternating
            // loops, while the stat panel opens back to full width. Otherwise the content is
            // revealed now for the first time.
            if (ParamData.IsGradeUp)
            {
                _newOrUpgradeImage.gameObject.SetActive(true);
                var seq = DOTween.Sequence();
                seq.AppendInterval(0.5f);
                seq.Append(_newOrUpgradeImage.transform.DOScale(1.2f, 0.2f));
                seq.Append(_newOrUpgradeImage.transform.DOScale(1f, 0.2f));
                seq.SetLoops(4, LoopType.Yoyo);
                _statTf.DOScaleX(1f, 0.5f).SetEase(Ease.OutQuint);
                G.SoundManager.PlaySfx("Sound/Sfx/GachaOpen1Up");
            }
            else
            {
                TweenHelper.PlayShow(_contentTf, false);
                G.SoundManager.PlaySfx("Sound/Sfx/GachaOpen1");
            }

            // The sun-rays effect is created as a child of this dialog and adjusted by the UI
            // manager with -5.
            GameObject fx = G.ResourceManager.Instantiate("Prefab/Fx/Sun_Shines_03", this.transform);
            G.UiManager.AdjustUiFx(fx.transform, -5);

            // The OK button appears half a second after the reveal, so the dialog cannot be closed
            // through it before then.
            yield return new WaitForSeconds(0.5f);
            TweenHelper.PlayShow(_buttonRoot, false);
        }

        /// <summary>
        /// Maps a grade to one of the three inspector colors, which serve for both shadows and
        /// outlines; any other grade gets white.
        /// </summary>
        public Color GetFontShadowColor(TownPeopleGradeType gradeType)
        {
            switch (gradeType)
            {
                case TownPeopleGradeType.Normal: return this.NormalFontShadowColor;
                case TownPeopleGradeType.Rare: return this.RareFontShadowColor;
                case TownPeopleGradeType.Legendary: return this.LegendaryFontShadowColor;
                default: return Color.white;
            }
        }
    }
}
