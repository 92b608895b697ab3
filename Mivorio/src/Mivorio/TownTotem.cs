/*
 * Shows a totem's buff as an animation, a battery icon and an optional countdown. Setup shows the
 * canvas, makes the button open the totem dialog except in carnival play, and starts
 * ProcessUpdate. ProcessUpdate keeps switching between an on phase and an off phase, depending on
 * whether the user's buffs contain the totem's data id. The on phase sets the battery level from
 * the share of time left every 0.5 s. The off phase plays "off" and checks once a second for the
 * buff to come back.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Collections;
using Akka.Interfaced;
using UnityEngine.UI;
using Spine.Unity;

namespace Mivorio
{
    public class TownTotem : TownObject
    {
        private SkeletonAnimation _animation;
        private Canvas _canvas;
        private Image _stateImage;
        private GameObject _remainTimeGo;
        private Text _remainTimeText;
        private Button _button;

        protected override void Awake()
        {
            base.Awake();
            
            _animation = transform.Find("Spine").GetComponent<SkeletonAnimation>();
            _canvas = transform.Find("Canvas").GetComponent<Canvas>();
            _stateImage = _canvas.transform.Find("StateImage").GetComponent<Image>();
            _remainTimeGo = _canvas.transform.Find("RemainTime").gameObject;
            _remainTimeText = _remainTimeGo.transform.Find("Text").GetComponent<Text>();
            _button = _canvas.transform.Find("Button").GetComponent<Button>();
        }

        public override void Setup()
        {
            base.Setup();
            
            _canvas.gameObject.SetActive(true);

            _button.onClick.AddListener(OnButtonClick);
            var totemData = Domain.TownTotemData.Table.TryGet(DataId);
            
            StartCoroutine(ProcessUpdate(totemData));
        }

        void OnButtonClick()
        {
            // 앙코르 씬에서는 도움말을 띄우지 않는다.
            if (G.MainContext.IsCarnivalPlay)
            {
                return;
            }
            
            IfTotemDialog.Param dialogParam = new IfTotemDialog.Param { DataId = DataId };
            G.UiManager.ShowModalPrefab("Prefab/Ui/TotemDialog", UiManager.ModalOption.BlackCurtain, dialogParam);
        }

        IEnumerator ProcessUpdate(Domain.TownTotemData totemData)
        {
            // Marks whether an off phase should sound. If the buff is already on at start, every
            // later off phase plays the sound. If it starts off, only that first off phase stays
            // silent.
            bool isOnStart = G.UserContext.Buffs.ContainsKey(totemData.Id);
            var batteryPath = "Texture/Ui/BatteryOff";
            while (true)
            {
                if (G.UserContext.Buffs.ContainsKey(totemData.Id))
                {
                    _animation.AnimationName = "on";

                    // Starts as true so the first pass of each on phase always loads the battery
                    // sprite.
                    bool isChange = true;
                    while (true)
                    {
                        if (!G.UserContext.Buffs.ContainsKey(totemData.Id))
                        {
                            _stateImage.DOKill();
                            break;
                        }

                        var buff = G.UserContext.Buffs[totemData.Id];
                        var duration = TimeSpan.FromSeconds(buff.Data.Duration);
                        var remainTime = buff.GetRemainTime(G.MainContext.C2S(DateTime.UtcNow));
                        // Less than one second left ends the on phase. The outer loop then checks
                        // the buff again.
                        if (remainTime.TotalSeconds < 1d)
                        {
                            _stateImage.DOKill();
                            break;
                        }
                        
                        // 배터리 변경
                        if (remainTime.TotalMinutes >= duration.TotalMinutes * 0.7f)
                        {
                            if (batteryPath != "Texture/Ui/Battery3")
                            {
                                batteryPath = "Texture/Ui/Battery3";
                                isChange = true;
                            }
                        }
                        else if (remainTime.TotalMinutes >= duration.TotalMinutes * 0.4f)
                        {
                            if (batteryPath != "Texture/Ui/Battery2")
                            {
                                batteryPath = "Texture/Ui/Battery2";
                                isChange = true;
                            }
                        }
                        else if (remainTime.TotalMinutes >= duration.TotalMinutes * 0.1f)
                        {
                            if (batteryPath != "Texture/Ui/Battery1")
                            {
                                batteryPath = "Texture/Ui/Battery1";
                                isChange = true;
                            }
                        }
                        else
                        {
                            if (batteryPath != "Texture/Ui/Battery0")
                            {
                                batteryPath = "Texture/Ui/Battery0";
                                isChange = true;
                            }
                        }
                
                        if (isChange)
                        {
                            _stateImage.sprite = G.ResourceManager.Load<Sprite>(batteryPath);
                            isChange = false;

                            if (batteryPath == "Texture/Ui/Battery0") // 배터리 0이면 깜빡이기를 할 것.
                            {
                                // Fades in and out every second without end. When the tween is
                                // killed, OnKill sets the color back to opaque white.
                                _stateImage.DOFade(0f, 1f).SetLoops(-1, LoopType.Yoyo).OnKill(() =>
                                {
                                    _stateImage.color = Color.white;
                                });
                            }
                            else
                            {
                                _stateImage.DOKill();
                            }
                        }

                        // The countdown follows G.IsShowInformation, and SetActive is called only
                        // when its state actually changes.
                        if (G.IsShowInformation)
                        {
                            if (!_remainTimeGo.activeSelf)
                            {
                                _remainTimeGo.SetActive(true);
                            }
                            _remainTimeText.text = remainTime.ConvertTimeSpanToString(true, true, true);
                        }
                        else
                        {
                            if (_remainTimeGo.activeSelf)
                            {
                                _remainTimeGo.SetActive(false);
                            }
                        }
                        
                        yield return new WaitForSeconds(0.5f);
                    }
                }
                else
                {
                    _animation.AnimationName = "off";
                    _stateImage.sprite = G.ResourceManager.Load<Sprite>("Texture/Ui/BatteryOff");
                    _remainTimeGo.SetActive(false);
                    
                    if (isOnStart)
                    {
                        G.SoundManager.PlaySfx("Sound/Sfx/TotemOff");
                    }
                    else
                    {
                        isOnStart = true;
                    }

                    // 버프가 커질 때까지 기다린다.
                    while (!G.UserContext.Buffs.ContainsKey(totemData.Id))
                    {
                        yield return new WaitForSeconds(1f);
                    }
                }
                
                // Yields one frame before choosing the next phase.
                yield return null;
            }
        }

        public void SetVisibleRenderObject(bool isVisible)
        {
            // Turns every direct child on or off, including the Spine object and the canvas.
            foreach (Transform tf in transform)
            {
                tf.gameObject.SetActive(isVisible);
            }
        }
    }
}
