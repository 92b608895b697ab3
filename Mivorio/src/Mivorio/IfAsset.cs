/*
 * Runs the heads-up panel that shows the player's gold, gem and point totals and animates changes
 * to them. Awake caches child icons and texts, binds each to a NumberCounter, starts the panel
 * hidden and stores itself in a static field that the static Play*Fx helpers rely on. While
 * enabled, it handles game events: scene start snaps the counters, and currency changes either
 * roll a counter or fly pooled coin effects before rolling it. UI mode events hide or show the
 * panel. PlayAssetFx and PlayRewardFx schedule staggered DOTween callbacks, so counter updates and
 * icon shakes land when the flying effects arrive.
 */
using DG.Tweening;
using Domain;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfAsset : MonoBehaviour
	{
        /// <summary>
        /// Each counter keeps its own tween, so gold, gem and point can animate at the same time
        /// without cancelling each other.
        /// </summary>
        NumberCounter _goldNumberCounter = new NumberCounter();
        NumberCounter _gemNumberCounter = new NumberCounter();
        NumberCounter _pointNumberCounter = new NumberCounter();

        TownManager _townManager;
		GameObject _goldIconGo;
		GameObject _gemIconGo;
        GameObject _pointIconGo;
		Text _goldText;
		Text _gemText;
		Text _pointText;

        /// <summary>
        /// Set in Awake; every static helper below dereferences it, so they can only be called
        /// after an instance has woken.
        /// </summary>
        static IfAsset _ifAsset;

        public Vector3 GoldIconPos => _goldIconGo.transform.position;
        public Vector3 GemIconPos => _gemIconGo.transform.position;
        public Vector3 PointIconPos => _pointIconGo.transform.position;

        void Awake()
		{
			// Found by object name; Awake fails if no object called TownManager exists.
			_townManager = GameObject.Find("TownManager").GetComponent<TownManager>();

            _goldIconGo = transform.Find("Gold/Icon").gameObject;
			_goldText = transform.Find("Gold/Text").GetComponent<Text>();
            _goldNumberCounter.AttachUi(_goldText, true);

			_gemIconGo = transform.Find("Gem/Icon").gameObject;
			_gemText = transform.Find("Gem/Text").GetComponent<Text>();
            _gemNumberCounter.AttachUi(_gemText, true);

			Button gemButton = transform.Find("Gem/Button").GetComponent<Button>();
			gemButton.onClick.AddListener(OnGemPlusButtonClick);

            _pointIconGo = transform.Find("Point/Icon").gameObject;
            _pointText = transform.Find("Point/Text").GetComponent<Text>();
            _pointNumberCounter.AttachUi(_pointText, true);

			// The panel starts hidden; OnGeGameUIModeChanged is what brings it back.
			TweenHelper.PlayHide(transform, true);
            _ifAsset = this;
        }

		void OnEnable()
		{
			// Registration here is paired one-to-one with OnDisable, so a disabled panel receives
			// no events; add or remove handlers in both places together.
			G.GameEventSystem.RegisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.RegisterHandler(typeof(GeGoldChanged), OnGeGoldChanged);
			G.GameEventSystem.RegisterHandler(typeof(GeGemChanged), OnGeGemChanged);
            G.GameEventSystem.RegisterHandler(typeof(GePointChanged), OnGePointChanged);
            G.GameEventSystem.RegisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
		}

		void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler(typeof(GeGameSceneStart), OnGeGameSceneStart);
			G.GameEventSystem.UnregisterHandler(typeof(GeGoldChanged), OnGeGoldChanged);
			G.GameEventSystem.UnregisterHandler(typeof(GeGemChanged), OnGeGemChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GePointChanged), OnGePointChanged);
            G.GameEventSystem.UnregisterHandler(typeof(GeGameUIModeChanged), OnGeGameUIModeChanged);
		}

		void OnGeGameSceneStart(IGameEvent arg)
		{
            // Scene start sets the values without animation and kills any running tween, so the
            // first later change animates from the real totals.
            _goldNumberCounter.SetImmediate(G.UserContext.User.Gold);
            _gemNumberCounter.SetImmediate(G.UserContext.User.Gem);
            _pointNumberCounter.SetImmediate(G.UserContext.User.Point);
		}

		void OnGeGoldChanged(IGameEvent arg)
		{
			GeGoldChanged e = arg as GeGoldChanged;
            // Shop purchases, and events without a positive DataId, only roll the counter; other
            // sources fly coins from the town object that produced the gold, up to 20 of them.
            if (e.Reason != UserContextChangeReason.BuyShopItem && e.DataId > 0)
            {
                int fxCount = CalcGoldFxCount(G.UserContext.User.Gold, e.Delta, 20);
				Transform tf = GetTownObjectTransfrom(e.DataId);
                if (tf != null)
                {
					// The counter is not played here; PlayAssetFx refreshes it when the first coin
					// lands. If the object is not found, the counter rolls immediately instead.
					PlayAssetFx(tf, false, fxCount);
                }
                else
                {
					_goldNumberCounter.Play(G.UserContext.User.Gold, 1f);
                }
            }
            else
            {
				_goldNumberCounter.Play(G.UserContext.User.Gold, 1f);
            }
		}

		void OnGeGemChanged(IGameEvent arg)
		{
            GeGemChanged e = arg as GeGemChanged;
            if (e.DataId > 0)
            {
                Transform tf = GetTownObjectTransfrom(e.DataId);
                if (tf != null)
                {
                    // The gem count is the delta clamped to 1..10, so a delta of 25 flies 10 gems
                    // and a delta of 3 flies 3.
                    int fxCount = Mathf.RoundToInt(Mathf.Clamp(e.Delta,1,10));
                    PlayAssetFx(tf, true, fxCount);
                }
                else
                {
                    _gemNumberCounter.Play(G.UserContext.User.Gem, 1f);
                }
            }
            else
            {
                _gemNumberCounter.Play(G.UserContext.User.Gem, 1f);
            }
		}

        void OnGePointChanged(IGameEvent arg)
        {
            _pointNumberCounter.Play(G.UserContext.User.Point, 1f);
        }

		void OnGeGameUIModeChanged(IGameEvent arg)
		{
			GeGameUIModeChanged e = arg as GeGameUIModeChanged;
			// These three modes hide the panel; any other mode shows it, but only if it is
			// currently hidden, so an already-visible panel is not replayed.
			if (e.Mode == GameUIMode.AddPeople ||
				e.Mode == GameUIMode.Building ||
				e.Mode == GameUIMode.Ruby)
			{
				TweenHelper.PlayHide(transform, false);
			}
			else
			{
				if (TweenHelper.IsHide(transform))
				{
					TweenHelper.PlayShow(transform, false);
				}
			}
		}

		void OnGemPlusButtonClick()
		{
			var param = new IfShopDialog.Param { OpenTab = ShopCategoryType.Gem };
			G.UiManager.ShowModalPrefab("Prefab/Ui/ShopDialog", UiManager.ModalOption.BlackCurtain, param);
		}

		Transform GetTownObjectTransfrom(int dataId)
		{
			// Integer division keeps the leading digits of the id: 130000005 / 10000000 is 13 and
			// is looked up as a building, while 14 is looked up as people. Any other prefix, or a
			// lookup that returns null, yields null.
			if (dataId / 10000000 == 13)
			{
				TownBuilding townBuilding = _townManager.GetTownBuilding(dataId);
				if (townBuilding != null)
				{
					return townBuilding.transform;
				}
			}
            else if (dataId / 10000000 == 14)
			{
				TownPeople townPeople = _townManager.GetTownPeople(dataId);
				if (townPeople != null)
				{
					return townPeople.transform;
				}
			}
			return null;
		}

        /// <summary>
        /// Effect i starts at i * fxOffset and flies for 1.5 s. fxOffset is 1/fxCount clamped to
        /// 0.05..0.1, so 20 effects start 0.05 s apart and 4 start 0.1 s apart. fxCount must be at
        /// least 1, because Min and Max throw on an empty array. Returns the counter animation
        /// length that the callers can wait on.
        /// </summary>
        public float PlayAssetFx(Transform startTf, bool isGem, int fxCount)
        {
			Vector2[] fx = new Vector2[fxCount];
			float fxOffset = Mathf.Clamp(1f / fxCount, 0.05f, 0.1f);

			for (int i = 0; i < fxCount; i++)
			{
				fx[i] = new Vector2(i * fxOffset, 1.5f);
			}
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			float zoomScale = cameraController.ZoomScale;
			Vector3 camPos = cameraController.transform.position;
            // Horizontal launch spread is ±2 units per effect, capped at ±50; for example, 20
            // effects spread ±40.
            float startRange = Mathf.Min(fxCount * 2, 50);

            Sequence seq = DOTween.Sequence();
			for (int i = 0; i < fxCount; i++)
			{
				float startTime = fx[i].x;
				float duration = fx[i].y;
				seq.InsertCallback(startTime, () =>
				{
					// startTf.position is read when each callback fires, so later effects follow
					// the object if it has moved.
					Vector3 startPos = startTf.position + Random.Range(-startRange, startRange) * Vector3.right;
					PlayCoinFx(isGem, startPos, startPos + Random.Range(150f, 200f) * Vector3.up, duration);
				});
			}

			// The earliest arrival is 0 + 1.5 and the latest is (n-1)*fxOffset + 1.5. For 20
			// effects that gives 1.5 and 2.45, so finalDuration is 0.95 + 0.5 = 1.45 s.
			float firstFxStartTime = fx.Select(v => v.x + v.y).Min();
			float endLastFxStartTime = fx.Select(v => v.x + v.y).Max();
			float finalDuration = endLastFxStartTime - firstFxStartTime + 0.5f;
			// Fires when the first effect lands and spans all later arrivals plus 0.5 s. Exactly
			// one of gem or gold is refreshed, because the flags are isGem and !isGem.
			seq.InsertCallback(firstFxStartTime, () =>
			{
                RefreshGemOrGold(isGem, !isGem, finalDuration);
                if (isGem)
                {
                    ShakeGem(finalDuration);
                }
                else
                {
                    ShakeGold(finalDuration);
                }
			});

			return finalDuration;
		}

		void PlayCoinFx(bool isGem, Vector3 startPos, Vector3 endPos, float duration)
		{
			string effectName = isGem ? "Gem" : "Coin";
			// The pooled effect is returned to the pool after its flight, with the stack sound on
			// landing and the coin sound at launch.
			Coin coin = Pooled.SpawnFx(effectName, transform).GetComponent<Coin>();
			coin.Play(Coin.Type.ZeroGravity, string.Format("Texture/Fx/{0}", effectName), startPos, endPos, duration);
			DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
			{
				Pooled.Despawn(coin.transform);
				G.SoundManager.PlaySfx("Sound/Sfx/MoneyStack");
			});
			G.SoundManager.PlaySfx("Sound/Sfx/Coin");
		}

        /// <summary>
        /// Both flags are independent, so passing true for both would roll both counters over the
        /// same duration.
        /// </summary>
        void RefreshGemOrGold(bool isGem, bool isGold, float duration)
        {
            if (isGem)
            {
				_gemNumberCounter.Play(G.UserContext.User.Gem, duration);
            }
            if (isGold)
            {
				_goldNumberCounter.Play(G.UserContext.User.Gold, duration);
            }
        }

        public void ShakeGold(float duration)
		{
			Shake(_goldIconGo.transform, _goldText.transform, duration);
		}

		public void ShakeGem(float duration)
		{
			Shake(_gemIconGo.transform, _gemText.transform, duration);
		}

        public void ShakePoint(float duration)
        {
            Shake(_pointIconGo.transform, _pointText.transform, duration);
        }

		/// <summary>
		/// Killing without completing and resetting the scale to one stops repeated shakes from
		/// starting at a scale left halfway through an earlier tween.
		/// </summary>
		void Shake(Transform iconTf, Transform textTf, float duration)
		{
			iconTf.DOKill(false);
			iconTf.localScale = Vector3.one;
			iconTf.DOShakeScale(duration, .5f, 10, 90f);

			textTf.DOKill(false);
			textTf.localScale = Vector3.one;
            // Only the icon shakes; the text gets a small 8% punch over the same duration.
            textTf.DOPunchScale(0.08f * Vector3.one, duration, 16, 1f);
		}

        /// <summary>
        /// Integer BigInteger division yields 10 fx per whole multiple of the previous total. With
        /// before 1000 and delta 500, the chain is 50000/1000 = 50, then 50/100 = 0, then 0*10 = 0,
        /// which clamps to 1. A delta of 1500 gives 1*10 = 10, and a delta of 3000 gives 30, which
        /// caps at maxCount. If before is 0 or negative, the result is 1. A negative delta, or a
        /// percent that int cannot parse, also ends at 1 through the clamp.
        /// </summary>
        static public int CalcGoldFxCount(BigInteger now, BigInteger delta, int maxCount)
        {
            int count = 1;
            BigInteger before = now - delta;
            if (before > 0)
            {
                BigInteger percent = delta * 100 / before / 100 * 10/*fx percent*/;
                if (percent >= maxCount)
                {
                    count = maxCount;
                }
                else
                {
                    int.TryParse(percent.ToString(), out count);
                }
                count = Mathf.Clamp(count, 1, maxCount);
            }
            return count;
        }

        /// <summary>
        /// Static entry point that flies gold from a transform through the stored instance and
        /// returns the counter duration.
        /// </summary>
        static public float PlayGoldFx(Transform startTf, int fxCount)
        {
            return _ifAsset.PlayAssetFx(startTf, false, fxCount);
        }

        static public void PlayGoldFx(Vector3 startPos, float duration)
		{
			// When the panel is shown, the coin targets the gold icon position divided by the
			// camera zoom and offset by the camera's x and y, and uses VisualGravity. When hidden,
			// the coin rises 150..200 units straight up under the HUD root with ZeroGravity.
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			float zoomScale = cameraController.ZoomScale;
			Vector3 camPos = cameraController.transform.position;

			Vector3 endPos = TweenHelper.IsShow(_ifAsset.transform) ?
				(_ifAsset.GoldIconPos / zoomScale) + new Vector3(camPos.x, camPos.y, 0) :
				startPos + Random.Range(150f, 200f) * Vector3.up;

			Transform effectParent = TweenHelper.IsShow(_ifAsset.transform) ?
				_ifAsset.transform :
				G.UiManager.GuiHudRoot.transform;
			Coin coin = Pooled.SpawnFx("Coin", effectParent).GetComponent<Coin>();
			coin.Play(TweenHelper.IsShow(_ifAsset.transform) ? Coin.Type.VisualGravity : Coin.Type.ZeroGravity, "Texture/Fx/Coin", startPos, endPos, duration);
			// On arrival, the gold icon gives a 0.2 s shake. This path does not play the counter;
			// the caller must refresh it.
			DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
			{
				_ifAsset.ShakeGold(0.2f);
				Pooled.Despawn(coin.transform);
				G.SoundManager.PlaySfx("Sound/Sfx/MoneyStack");
			});
			G.SoundManager.PlaySfx("Sound/Sfx/Coin");
		}

		static public void PlayGemFx(Vector3 startPos, float duration)
		{
			CameraController cameraController = Camera.main.GetComponent<CameraController>();
			float zoomScale = cameraController.ZoomScale;
			Vector3 camPos = cameraController.transform.position;

			Vector3 endPos = TweenHelper.IsShow(_ifAsset.transform) ?
				(_ifAsset.GemIconPos / zoomScale) + new Vector3(camPos.x, camPos.y, 0) :
				startPos + Random.Range(150f, 200f) * Vector3.up;

			Transform effectParent = TweenHelper.IsShow(_ifAsset.transform) ? 
				_ifAsset.transform : 
				G.UiManager.GuiHudRoot.transform;
			// Same flow as the gold version, except that arrival plays no stack sound and only
			// shakes the gem icon.
			Coin coin = Pooled.SpawnFx("Gem", effectParent).GetComponent<Coin>();
			coin.Play(TweenHelper.IsShow(_ifAsset.transform) ? Coin.Type.VisualGravity : Coin.Type.ZeroGravity, "Texture/Fx/Gem", startPos, endPos, duration);
			DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
			{
				_ifAsset.ShakeGem(0.2f);
				Pooled.Despawn(coin.transform);
			});
			G.SoundManager.PlaySfx("Sound/Sfx/Gem");
		}

        static public void PlayPointFx(Vector3 startPos, float duration)
        {
            CameraController cameraController = Camera.main.GetComponent<CameraController>();
            float zoomScale = cameraController.ZoomScale;
            Vector3 camPos = cameraController.transform.position;

            Vector3 endPos = TweenHelper.IsShow(_ifAsset.transform) ?
                (_ifAsset.PointIconPos / zoomScale) + new Vector3(camPos.x, camPos.y, 0) :
                startPos + Random.Range(150f, 200f) * Vector3.up;

            Transform effectParent = TweenHelper.IsShow(_ifAsset.transform) ?
                _ifAsset.transform :
                G.UiManager.GuiHudRoot.transform;
            // Same flow again, targeting the point icon with the point sound at launch.
            Coin coin = Pooled.SpawnFx("Point", effectParent).GetComponent<Coin>();
            coin.Play(TweenHelper.IsShow(_ifAsset.transform) ? Coin.Type.VisualGravity : Coin.Type.ZeroGravity, "Texture/Fx/Point", startPos, endPos, duration);
            DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
            {
                _ifAsset.ShakePoint(0.2f);
                Pooled.Despawn(coin.transform);
            });
            G.SoundManager.PlaySfx("Sound/Sfx/Point");
        }

        static public void PlayBasicTicketFx(Vector3 startPos, float duration)
		{
            // Min(10, 50) is always 10, so tickets launch within ±10 units and always rise
            // straight up, whether or not the panel is shown.
            float maxStartRange = Mathf.Min(10, 50);
            startPos += Random.Range(-maxStartRange, maxStartRange) * Vector3.right;
            Vector3 endPos = startPos + Random.Range(150f, 200f) * Vector3.up;
            Transform effectParent =  TweenHelper.IsShow(_ifAsset.transform) ? _ifAsset.transform : G.UiManager.GuiHudRoot.transform;
			Coin coin = Pooled.SpawnFx("BasicTicket", effectParent).GetComponent<Coin>();
			coin.Play(Coin.Type.ZeroGravity, "Texture/Fx/BasicTicket", startPos, endPos, duration);
			DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
			{
				Pooled.Despawn(coin.transform);
			});
			G.SoundManager.PlaySfx("Sound/Sfx/BasicTicket");
		}

		static public void PlaySpecialTicketFx(Vector3 startPos, float duration)
        {
            // Identical to the basic ticket flow apart from the pooled effect name, texture and
            // sound.
            float maxStartRange = Mathf.Min(10, 50);
            startPos += Random.Range(-maxStartRange, maxStartRange) * Vector3.right;
            Vector3 endPos = startPos + Random.Range(150f, 200f) * Vector3.up;
			Transform effectParent = TweenHelper.IsShow(_ifAsset.transform) ? _ifAsset.transform : G.UiManager.GuiHudRoot.transform;
			Coin coin = Pooled.SpawnFx("SpecialTicket", effectParent).GetComponent<Coin>();
			coin.Play(Coin.Type.ZeroGravity, "Texture/Fx/SpecialTicket", startPos, endPos, duration);
			DOTween.Sequence().AppendInterval(duration).AppendCallback(() =>
			{
				Pooled.Despawn(coin.transform);
			});
			G.SoundManager.PlaySfx("Sound/Sfx/SpecialTicket");
		}

		/// <summary>
		/// Every reward type with a positive amount gets its own sequence, so gold, gems, points
		/// and tickets play at once rather than one after another.
		/// </summary>
		static public void PlayRewardFx(RewardBox rewardBox, Vector3 startPos, float duration = 1f)
		{
			if (rewardBox.Gold > 0 || rewardBox.GoldMulOfSumProceedsPerSec > 0)
			{
                BigInteger totalGold = rewardBox.Gold;
                if(rewardBox.GoldMulOfSumProceedsPerSec > 0)
                {
                    // The per-second multiplier share is added before counting effects. The
                    // current gold is treated as the post-reward total, so before is computed as
                    // gold minus totalGold.
                    totalGold += rewardBox.GetValueGoldMulOfSumPerSec();
				}
                int fxCount = CalcGoldFxCount(G.UserContext.User.Gold, totalGold, 20);
                float fxOffset = Mathf.Clamp(1f / fxCount, 0.05f, 0.1f);

				// Each AppendCallback is followed by an AppendInterval, so launches are fxOffset
				// apart. For example, 20 coins launch 0.05 s apart over about 1 s.
				Sequence seq = DOTween.Sequence();
				for (int i = 0; i < fxCount; i++)
				{
                    seq.AppendCallback(() =>
					{
						PlayGoldFx(startPos, duration);
					});
					seq.AppendInterval(fxOffset);
				}
			}

			// Shared by all non-gold rewards: the count is clamped to 1..10, and each launch calls
			// the given static fx method with the same start position and duration.
			System.Action<int, System.Action<Vector3, float>> playCheckTicketFx = (count, playFx) =>
			{
				int fxCount = Mathf.RoundToInt(Mathf.Clamp(count, 1, 10));
				float fxOffset = Mathf.Clamp(1f / fxCount, 0.05f, 0.1f);
				Sequence seq = DOTween.Sequence();
				for (int i = 0; i < fxCount; i++)
				{
					seq.AppendCallback(() =>
					{
						playFx(startPos, duration);
					});
					seq.AppendInterval(fxOffset);
				}
			};

			if (rewardBox.Gem > 0)
			{
				playCheckTicketFx(rewardBox.Gem, PlayGemFx);
			}

            if (rewardBox.Point > 0)
            {
                playCheckTicketFx(rewardBox.Point, PlayPointFx);
            }

			if (rewardBox.BasicTicket > 0)
			{
				playCheckTicketFx(rewardBox.BasicTicket, PlayBasicTicketFx);
			}

			if (rewardBox.SpecialTicket > 0)
			{
				playCheckTicketFx(rewardBox.SpecialTicket, PlaySpecialTicketFx);
			}
		}

        /// <summary>
        /// Rolls a displayed BigInteger toward a target. A 0..1 float is tweened, and each step is
        /// mapped onto the from/to range.
        /// </summary>
        public class NumberCounter
        {
            public BigInteger Number => _curNumber;
            BigInteger _curNumber;
            BigInteger _fromNumber;
            BigInteger _toNumber;
            Tweener _tween;
            float _tweenValue;
            Text _text;
            bool _isUnitFormat;

            public void AttachUi(Text text, bool isUnitFormat)
            {
                _text = text;
                _isUnitFormat = isUnitFormat;
            }

            public void SetImmediate(BigInteger number)
            {
                ClearTween();
                _curNumber = _fromNumber = _toNumber = number;
                // Unlike SetTweenValue, this writes the text without a null check, so AttachUi
                // must have been called first.
                _text.text = GetNumberString(number);
            }

            public void Play(BigInteger newNumber, float duration)
            {
                // A repeat of the current target is ignored, which keeps a running roll from
                // restarting. Before any call, the target is zero.
                if (newNumber == _toNumber)
                {
                    return;
                }
                if (_tween != null)
                {
                    // 기존 튠의 남은 시간 중 큰 쪽을 선택
                    float remainDuration = _tween.Duration(true) - _tween.Elapsed(true);
                    duration = Mathf.Max(remainDuration, duration);
                }
                // The roll starts from the value currently shown, so retargeting mid-roll
                // continues smoothly instead of jumping back.
                _fromNumber = _curNumber;
                _toNumber = newNumber;
                _tweenValue = 0;
                ClearTween();
                // The linear tween drives only _tweenValue; OnComplete clears _tween so the next
                // Play does not read a finished tween's remaining time.
                _tween = DOTween.To(() => _tweenValue, (v) => { SetTweenValue(v); }, 1, duration).SetEase(Ease.Linear)
                        .OnComplete(() => { _tween = null; });
            }

            string GetNumberString(BigInteger number)
            {
                if (_isUnitFormat)
                {
                    return StringHelper.ConvertUnitNumberToString(number);
                }
                return number.ToString();
            }

            void SetTweenValue(float v)
            {
                _tweenValue = v;
                float ratio = 100f;
                // Progress is truncated to whole percent. From 1000 to 2000 at v = 0.505, the step
                // is 50, giving 1000 + 1000*50/100 = 1500. At v = 1 the value lands exactly on
                // _toNumber.
                _curNumber = _fromNumber + (_toNumber - _fromNumber) * (long)(Mathf.Clamp01(v) * ratio) / (BigInteger)ratio;
                if (_text != null)
                {
                    _text.text = GetNumberString(_curNumber);
                }
            }

            /// <summary>
            /// Kill stops the tween without completing it, so its OnComplete does not run; the
            /// field is nulled here instead.
            /// </summary>
            void ClearTween()
            {
                if (_tween != null)
                {
                    _tween.Kill();
                    _tween = null;
                }
            }
        }
    }
}
