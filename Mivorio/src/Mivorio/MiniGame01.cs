/*
 * A catch-and-throw minigame: items fly across the screen on arcing tweens, the player presses one
 * to freeze it, then flicks up to throw it into the basket or down to discard it, and each basket
 * hit can grant time, score or rewards. Start runs ProcessGame, which fades in, runs one or more
 * timed rounds through ProcessGameInternal with a continue prompt between them, and then reports
 * the score and leaves the scene. Update counts RemainTime down while the rounds spawn items. The
 * pointer handlers share _pickedItem. _itemList and _putAndShowItemCount follow every spawn, put
 * and despawn so that clearing and reward caps stay consistent.
 */
using DG.Tweening;
using Domain;
using Domain.MiniGame01;
using static Mivorio.MainContext;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mivorio
{
    public class MiniGame01 : MonoBehaviour
    {
        /// <summary>
        /// Ascending draw order: the item trail goes under the item sprite, which goes under the
        /// bottom sprite, which goes under the UI canvas.
        /// </summary>
        enum SortingOrder
        {
            ItemTrail = 1,
            Item,
            Bottom,
            UI,
        }

        /// <summary>
        /// Template for Pooled.Spawn; Awake detaches, hides and deactivates it, so it is never
        /// shown as a live item.
        /// </summary>
        Transform _item;
        Transform _basket;
        Transform _bottom;
        Spine.Unity.SkeletonAnimation _skeletonAnimation;

        float _remainTime;
        /// <summary>
        /// ElapsedTime at which the last forced Time item was spawned; the config uses it to work
        /// out when the next one is due.
        /// </summary>
        float _lastTimeItemSpawnTime;
        Transform _pickedItem;
        List<Transform> _itemList = new List<Transform>();
        /// <summary>
        /// Per reward type, the icon resource path (empty means no icon), the text suffix after the
        /// amount, and the colour of the roll-up message built in OnPutItem.
        /// </summary>
        Dictionary<ProductType, Tuple<string, string, Color>> _messageEntities = new Dictionary<ProductType, Tuple<string, string, Color>>
        {
            { ProductType.TimeReward, Tuple.Create(string.Empty, "sec", new Color(1f, .40784313725490196f, .40784313725490196f)) } ,
            { ProductType.CoinReward, Tuple.Create(string.Empty, "p", new Color(1f, .9490196078431372f, .4f)) } ,
            { ProductType.DiaReward, Tuple.Create("Texture/Ui/IC_jewel", string.Empty, new Color(.9921568627450981f, .3215686274509804f, .6392156862745098f)) } ,
            { ProductType.BasicTicketReward, Tuple.Create("Texture/Ui/IconBasicTicket", string.Empty, new Color(.6078431372549019f, 1f, .3843137254901961f)) } ,
            { ProductType.SpecialTicketReward, Tuple.Create("Texture/Ui/IconSpecialTicket", string.Empty, new Color(.9921568627450981f, .3215686274509804f, .6392156862745098f)) } ,
        };
        /// <summary>
        /// Shown-or-put count per item type: +1 on spawn, +1 on a basket put, -1 on despawn. A put
        /// item therefore nets 1 and a flying item counts 1, which IsSpawnable compares with the
        /// reward caps.
        /// </summary>
        Dictionary<ItemType, int> _putAndShowItemCount = new Dictionary<ItemType, int>();

        public int Score { get; private set; }
        /// <summary>
        /// Clamped to [0, PlayTime], so time rewards and the continue time can never exceed
        /// PlayTime. For example, with PlayTime 60 and 58 seconds left, +5 gives 60.
        /// </summary>
        public float RemainTime { get { return _remainTime; } set { _remainTime = Mathf.Clamp(value, 0f, Config.PlayTime); } }
        /// <summary>
        /// When PlayTime is 0, the clamp forces RemainTime to 0, and the zero check returns 0
        /// instead of dividing 0 by 0.
        /// </summary>
        public float RemainTimeRatio { get { return RemainTime == 0f ? 0f : Mathf.Min(RemainTime / Config.PlayTime, 1f); } }
        public float ElapsedTime { get; private set; }
        public bool IsPaused { get; private set; }

        //도전 모메트 관련
        public int GoalItemCount { get; private set; }
        public int GoalStreakCount { get; private set; }
        public ItemType GoalItemType { get; private set; }

        MiniGame01Config Config { get { return MiniGame01Config.Data; } }
        /// <summary>
        /// Read from global state on every access, as are MiniGameData and Config, so each reflects
        /// whatever the main context holds at that moment.
        /// </summary>
        MiniGameContext MiniGameContext { get { return G.MainContext.CurrentMiniGameContext; } }
        MiniGameData MiniGameData { get { return MiniGameData.Table.TryGet(MiniGameContext.DataId); } }
        IfMiniGame01DashBoard DashBoard { get; set; }

        void Awake()
        {
            // The dashboard is looked up by object name under the HUD root, so renaming that
            // object breaks this lookup.
            DashBoard = G.UiManager.GuiHudRoot.transform.Find("DashBoard").GetComponent<IfMiniGame01DashBoard>();
            _item = transform.Find("Item");
            _item.SetParent(null, false);
            _item.hideFlags = HideFlags.HideInHierarchy;
            _item.gameObject.SetActive(false);
            _basket = transform.Find("Basket");
            _bottom = transform.Find("Bottom");
            _skeletonAnimation = transform.Find("Racconing").GetComponent<Spine.Unity.SkeletonAnimation>();

            ArrangeSortingOrder();
        }

        void Start()
        {
            StartCoroutine(ProcessGame());
        }

        void Update()
        {
            // With time exhausted, a pause or a stop, the timer freezes, but the clock sound is
            // still updated so that it stops or pauses as well.
            if (RemainTime <= 0f || IsPaused || MiniGameContext.IsStop)
            {
                UpdateLackOfTime();
                return;
            }

            // The setter clamps at 0, so an overshoot lands exactly on 0, which ends the round
            // loop in ProcessGameInternal.
            RemainTime -= Time.deltaTime;
            ElapsedTime += Time.deltaTime;

            UpdateLackOfTime();
        }

        void ArrangeSortingOrder()
        {
            _item.GetComponent<TrailRenderer>().sortingOrder = (int)SortingOrder.ItemTrail;
            _item.GetComponent<SpriteRenderer>().sortingOrder = (int)SortingOrder.Item;
            _bottom.GetComponent<SpriteRenderer>().sortingOrder = (int)SortingOrder.Bottom;
            G.UiManager.GuiCanvas.GetComponent<Canvas>().sortingOrder = (int)SortingOrder.UI;
        }

        /// <summary>
        /// Whole-session coroutine: intro with the timer paused, then rounds, then shutdown and a
        /// return to GameScene.
        /// </summary>
        IEnumerator ProcessGame()
        {
            Score = 0;
            RemainTime = Config.PlayTime;
            ElapsedTime = 0f;
            _lastTimeItemSpawnTime = 0f;
            // Seeds every ItemType with 0 so the ++ and -- indexers never hit a missing key.
            _putAndShowItemCount = ItemTypeExt.Values.ToDictionary(t => t, t => 0);

            // Fades the lobby music to silence over 2 seconds and stops it once the fade is done.
            G.SoundManager.SetVolume(GameConst.Data.MiniGameLobbyBgm, 0f, 2f, () => G.SoundManager.Stop(GameConst.Data.MiniGameLobbyBgm));

            // Keeps Update from consuming time during the fade-in and the enter sequence.
            IsPaused = true;
            yield return DashBoard.Fadein(2f);
            G.SoundManager.PlayBgm(MiniGameData.Bgm);
            G.SoundManager.SetVolume(MiniGameData.Bgm, 1f);
            yield return MiniGameProcessor.ProcessEnterMiniGame();
            IsPaused = false;

            // If the game stops, or a continued round has just ended with IsContinue still set,
            // the loop exits. Otherwise the continue prompt runs, and acceptance starts another
            // round with PlayContinueTime.
            while (true)
            {
                yield return ProcessGameInternal();

                // Items still in flight are removed between rounds and before shutdown.
                ClearItems();

                if (MiniGameContext.IsStop || MiniGameContext.IsContinue)
                {
                    break;
                }
                else
                {
                    yield return MiniGameProcessor.ProcessContinueMiniGame();
                    if (!MiniGameContext.IsContinue)
                    {
                        break;
                    }
                }
            }

            //종료
            G.SoundManager.SetVolume(MiniGameData.Bgm, 0f);
            G.SoundManager.Stop(MiniGameData.Bgm);
            yield return MiniGameProcessor.ProcessStopMiniGame(Score);
            yield return DashBoard.Fadeout(2f);
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
        }

        /// <summary>
        /// One timed round: it keeps spawning items until RemainTime reaches 0 or the game is
        /// stopped.
        /// </summary>
        IEnumerator ProcessGameInternal()
        {
            //초기화
            RemainTime = MiniGameContext.IsContinue ? Config.PlayContinueTime : Config.PlayTime;
            // A count of 0 makes TryInitGoal pick a new goal straight away, and because it rerolls
            // while the pick equals the current type, the first goal is never Strawberry.
            GoalItemType = ItemType.Strawberry;
            GoalItemCount = 0;
            GoalStreakCount = 0;

            while (RemainTime > 0)
            {
                if (MiniGameContext.IsStop)
                {
                    break;
                }

                yield return TryInitGoal();

                // The config derives the spawn delay from ElapsedTime, so the delay can change as
                // the session goes on. WaitForSeconds runs on scaled time.
                yield return new WaitForSeconds((float)Config.PickSpawnInterval(ElapsedTime));

                ItemType itemType;
                // Rerolls until IsSpawnable accepts the type, so item types that have reached
                // their reward cap are skipped.
                while (true)
                {
                    itemType = Config.PickItemType(GoalItemType);
                    if (IsSpawnable(itemType))
                    {
                        break;
                    }
                }

                //타임 스타팅 이벤트 아이템
                if (Config.CalcNextTiemItemSpawnTime(_lastTimeItemSpawnTime) <= ElapsedTime)
                {
                    _lastTimeItemSpawnTime = ElapsedTime;
                    itemType = ItemType.Time;
                }

                SpawnItem(itemType);
            }
        }

        /// <summary>
        /// Launches one item from one side to the other along a parabola, taking 3 seconds of tween
        /// time, and registers it for tracking.
        /// </summary>
        void SpawnItem(ItemType itemType)
        {
            float sign = UnityEngine.Random.Range(500f, 600f);
            float height = UnityEngine.Random.Range(-500f, -600f);
            bool left = XorRand.StaticValue % 2 == 0;
            // left is chosen at random; the start x is on that side and the goal x is mirrored, so
            // every item crosses the centre line.
            Vector3 startPos = new Vector3(UnityEngine.Random.Range(200f, 800f) * (left ? -1 : 1), height, 0);
            Vector3 goalPos = new Vector3(UnityEngine.Random.Range(200f, 800f) * (left ? 1 : -1), height, 0);

            //스폰
            Transform item = Pooled.Spawn("Ui", _item, transform);
            // The name must stay equal to the ItemType name, because DespawnItem and OnPutItem
            // parse it back into the enum.
            item.name = itemType.ToString();
            item.localPosition = startPos;
            item.localRotation = Quaternion.identity;
            item.gameObject.SetActive(true);
            var sr = item.GetComponent<SpriteRenderer>();
            sr.color = Color.white;
            sr.sprite = G.ResourceManager.Load<Sprite>(string.Format("Texture/MiniGame01/{0}", itemType.ToString()));
            var draggable = item.GetComponent<Draggable>();
            // Pooled objects are reused, so the handlers are reassigned on each spawn. The
            // collider and trail are re-enabled because a throw disables them.
            draggable.OnDragEvent = OnDrag;
            draggable.OnEndDragEvent = OnEndDrag;
            var pointHandler = item.GetComponent<PointerHandler>();
            pointHandler.OnPointerDownEvent = OnPointerDown;
            pointHandler.OnPointerUpEvent = OnPointerUp;
            var trailRenderer = item.GetComponent<TrailRenderer>();
            trailRenderer.enabled = true;
            item.GetComponent<CircleCollider2D>().enabled = true;
            float gravityVelocity = 4f * sign;
            float gravity = 8f * sign;

            float time = 0f;
            float duration = 3f;
            float rotationSpeed = (XorRand.StaticValue % 2 == 0 ? -1 : 1) * UnityEngine.Random.Range(10f, 20f);
            // Removes any tween left over from the object's previous use in the pool.
            item.DOKill();
            // time is eased from 0 to 3 with OutCubic, so items move fast early and slowly near
            // the end; OnUpdate maps it to position and rotation.
            DOTween.Sequence()
                .SetTarget(item)
                .Append(DOTween.To(() => time, (v) => time = v, duration, duration).SetEase(Ease.OutCubic))
                .OnUpdate(() =>
                {
                    if (time > 0)
                    {
                        float ratio = time / duration;

                        Vector3 newPos = Vector3.Lerp(startPos, goalPos, ratio);
                        // The arc offset is 4s(r - r²), which is 0 at both ends and peaks at s
                        // when r=0.5. For example, with sign=550 the item rises 550 units above
                        // its start height at mid-flight.
                        newPos.y += gravityVelocity * ratio - 0.5f * gravity * ratio * ratio;
                        item.transform.localPosition = newPos;
                        // Rotation grows with time; for example, a rotationSpeed of 15 reaches 45
                        // degrees when time hits 3.
                        item.localRotation = Quaternion.Euler(0, 0, time * rotationSpeed);
                    }
                })
                .OnComplete(() =>
                {
                    // An item that is never caught flies off the far side and goes back to the
                    // pool.
                    DespawnItem(item);
                });

            _itemList.Add(item);
            IncreatePutAndShopItemCount(itemType);
        }

        /// <summary>
        /// Loops the clock tick only while 0 &lt; RemainTime ≤ 10. It stops the tick on a stop,
        /// pauses it while timeScale is 0, and resumes it otherwise on every frame.
        /// </summary>
        void UpdateLackOfTime()
        {
            string sfxClockTic = "Sound/SfxMiniGame01/LackOfTime";
            if (MiniGameContext.IsStop)
            {
                G.SoundManager.Stop(sfxClockTic);
            }
            else if (Time.timeScale == 0)
            {
                G.SoundManager.Pause(sfxClockTic);
            }
            else
            {
                G.SoundManager.UnPause(sfxClockTic);

                if ((RemainTime <= 10) && (RemainTime > 0))
                {
                    if (!G.SoundManager.IsPlaying(sfxClockTic))
                    {
                        G.SoundManager.Play(sfxClockTic, true, SoundManager.SoundType.Sfx);
                    }
                }
                else
                {
                    G.SoundManager.Stop(sfxClockTic);
                }
            }
        }

        /// <summary>
        /// ClearItems passes false because it is iterating _itemList and clears the list
        /// afterwards.
        /// </summary>
        void DespawnItem(Transform item, bool isRemoveItemList = true)
        {
            Pooled.Despawn(item);
            if (isRemoveItemList)
            {
                _itemList.Remove(item);
            }

            var itemType = (ItemType)Enum.Parse(typeof(ItemType), item.name);
            DecreasePutAndShopItemCount(itemType);
        }

        /// <summary>
        /// Pauses the pressed item's tweens, so it hangs in place until a drag or release decides
        /// what happens to it.
        /// </summary>
        void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
        {
            _pickedItem = eventData.pointerPressRaycast.gameObject.transform;
            _pickedItem.DOPause();
        }

        void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // A tap without a drag lets the item resume its flight; drags are resolved by OnDrag
            // and OnEndDrag.
            if (_pickedItem && !eventData.dragging)
            {
                _pickedItem.DOPlay();
                _pickedItem = null;
            }
        }

        void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_pickedItem == null)
            {
                return;
            }

            Vector3 goalPos = _basket.transform.localPosition;
            float yDiff = eventData.position.y - eventData.pressPosition.y;
            // Vertical movement under 10 units is ignored, so later drag events can still decide
            // the direction.
            if (Mathf.Abs(yDiff) < 10.0f)
            {
                return;
            }

            Transform item = _pickedItem;
            // Clearing the pick makes only the first qualifying drag event throw the item, and
            // makes OnEndDrag skip resuming it.
            _pickedItem = null;
            if (yDiff > 0f)
            {
                float distance = Vector3.Distance(item.transform.localPosition, goalPos);
                float straightSpeed = 500f;
                // The throw runs at 500 units per second: a distance of 1000 takes 2 seconds,
                // eased with OutCirc.
                float moveTime = distance / straightSpeed;

                item.GetComponent<TrailRenderer>().enabled = false;
                // Disabling the collider stops a thrown item from being pressed again.
                item.GetComponent<CircleCollider2D>().enabled = false;
                item.DOKill();
                DOTween.Sequence()
                    .SetTarget(item)
                    .Append(item.DOLocalMove(goalPos, moveTime).SetEase(Ease.OutCirc))
                    .AppendCallback(() => OnPutItem(item))
                    .AppendInterval(0.3f)
                    .Append(item.GetComponent<SpriteRenderer>().DOFade(0, 0.3f))
                    .OnComplete(() =>
                    {
                        DespawnItem(item);
                    });

                G.SoundManager.PlaySfx("Sound/SfxMiniGame01/ThrowBasket");
            }
            else
            {
                item.GetComponent<TrailRenderer>().enabled = false;
                item.GetComponent<CircleCollider2D>().enabled = false;
                item.DOKill();
                DOTween.Sequence()
                    .SetTarget(item)
                    .Append(item.DOLocalMove(new Vector3(0f, -600f, 0), 1.0f))
                    .Append(item.GetComponent<SpriteRenderer>().DOFade(0, 0.3f))
                    .OnComplete(() =>
                    {
                        DespawnItem(item);
                    });

                G.SoundManager.PlaySfx("Sound/SfxMiniGame01/ThrowAway");
            }
        }

        /// <summary>
        /// A drag that ended under the 10-unit threshold never threw the item, so its flight
        /// resumes.
        /// </summary>
        void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (_pickedItem == null)
            {
                return;
            }

            _pickedItem.DOPlay();
            _pickedItem = null;
        }

        /// <summary>
        /// Turns a basket arrival into goal progress, a reward, a sound, a roll-up message and an
        /// animation.
        /// </summary>
        void OnPutItem(Transform item)
        {
            var itemType = (ItemType)Enum.Parse(typeof(ItemType), item.name);
            var itemCategory = itemType.ToItemCategory();
            bool isGoalMissing = false;
            if (itemCategory == ItemCategory.FruitGoal)
            {
                if (itemType != GoalItemType)
                {
                    isGoalMissing = true; //도전 모멘트 과일 미션 실패
                    itemCategory = ItemCategory.FruitGoalMissing;
                }
                else if (GoalItemCount <= 0)
                {
                    // Reaching this return skips the reward, the message and the cap count for
                    // this item.
                    return; //이미 도전모멘트의 과일목표 개수를 채워 무시처리
                }
            }

            int scoreBonus = 0;
            switch (itemCategory)
            {
                case ItemCategory.FruitGoal:
                    {
                        GoalItemCount -= 1;
                        GoalStreakCount += 1;
                        // Every goal hit counts down the goal and extends the streak; the combo
                        // display starts from the second hit in a row.
                        scoreBonus = Config.GetGoalStreakScore(GoalStreakCount);
                        if (GoalStreakCount > 1)
                        {
                            DashBoard.ShowCombo(GoalStreakCount, scoreBonus > 0);
                        }
                    }
                    break;
                case ItemCategory.Fruit:
                case ItemCategory.FruitGoalMissing:
                    {
                        // Any other fruit, including a wrong goal fruit, breaks the streak.
                        GoalStreakCount = 0;
                    }
                    break;
            }

            ItemData itemData;
            // Categories with no ItemData give nothing further: no reward, sound, message or
            // animation.
            if (!(Config.ItemDataByCategory.TryGetValue(itemCategory, out itemData)))
            {
                return;
            }

            int productValue = itemData.ProductValue;
            switch (itemData.ProductType)
            {
                case ProductType.TimeReward:
                    {
                        // The setter caps the added time at PlayTime.
                        RemainTime += itemData.ProductValue;
                    }
                    break;
                case ProductType.CoinReward:
                    {
                        // A positive streak bonus replaces the base value in both the score and
                        // the message; for example, base 10 with bonus 30 adds and shows +30.
                        productValue = scoreBonus > 0 ? scoreBonus : itemData.ProductValue; //콤보 점수 발생했을 경우 보너스 점수로 연출
                        Score += productValue;
                    }
                    break;
                case ProductType.DiaReward:
                    {
                        G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 1, 0, 0);
                    }
                    break;
                case ProductType.BasicTicketReward:
                    {
                        G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 0, 1, 0);
                    }
                    break;
                case ProductType.SpecialTicketReward:
                    {
                        G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 0, 0, 1);
                    }
                    break;
            }

            // The second increment for this item; after the despawn it nets 1, so put rewards keep
            // counting against the caps.
            IncreatePutAndShopItemCount(itemType);

            // Sound priority: the streak bonus sound first, then the wrong-fruit sound, then the
            // item's own sound.
            string sfxName = scoreBonus > 0 ? "Sound/SfxMiniGame01/Yippie" : isGoalMissing ? Config.SfxWrongFruit : itemData.SfxName;
            if (!string.IsNullOrEmpty(sfxName))
            {
                G.SoundManager.PlaySfx(sfxName);
            }

            var messageEntity = _messageEntities[itemData.ProductType];
            // "+" is added only for positive values; for example, 5 with the suffix "sec" shows as
            // "+5sec". An empty icon path is passed as null.
            DashBoard.ShowRollUpMessage(string.IsNullOrEmpty(messageEntity.Item1) ? null : messageEntity.Item1, string.Format("{0}{1}{2}", productValue > 0 ? "+" : string.Empty, productValue, messageEntity.Item2), messageEntity.Item3);
            PlayAnimation(itemData.AnimationName);
        }

        /// <summary>
        /// Runs only once the current goal has reached 0. It needs FruitValues to hold a fruit
        /// other than the current goal, or the reroll loop never exits.
        /// </summary>
        IEnumerator TryInitGoal()
        {
            if (GoalItemCount > 0)
            {
                yield break;
            }

            //신규로 도전할 과일 설정
            var newFruit = GoalItemType;
            while (newFruit == GoalItemType)
            {
                newFruit = ItemTypeExt.FruitValues.PickRandom();
            }
            GoalItemType = newFruit;
            GoalItemCount = Config.GoalItemCount;
            GoalStreakCount = 0;

            //도전 과일 관련 초기화
            ClearItems();
            IsPaused = true;
            yield return DashBoard.ShowGoalNotice();
            IsPaused = false;
        }

        void PlayAnimation(string aniName)
        {
            // Resets the pose and tracks so the new clip starts cleanly, then queues the looping
            // "normal" clip after the one-shot finishes.
            _skeletonAnimation.Skeleton.SetToSetupPose();
            _skeletonAnimation.AnimationState.ClearTracks();
            _skeletonAnimation.AnimationState.SetAnimation(0, aniName, false);
            _skeletonAnimation.AnimationState.AddAnimation(0, "normal", true, 0);
        }

        void ClearItems()
        {
            _itemList.ForEachItem(i =>
            {
                // DOKill removes the tweens without completing them, so their OnComplete despawns
                // don't run; the despawn is done directly instead.
                i.DOKill();
                DespawnItem(i, false);
            });
            _itemList.Clear();
        }

        void IncreatePutAndShopItemCount(ItemType itemType)
        {
            _putAndShowItemCount[itemType]++;
        }

        void DecreasePutAndShopItemCount(ItemType itemType)
        {
            _putAndShowItemCount[itemType]--;
        }

        /// <summary>
        /// Only gem and ticket reward types are capped, against MiniGameData limits. For example,
        /// with MaxGem 2, one gem in flight plus one already put blocks further gems until the
        /// flying one despawns.
        /// </summary>
        bool IsSpawnable(ItemType itemType)
        {
            ItemData itemData;
            if (Config.ItemDataByCategory.TryGetValue(itemType.ToItemCategory(), out itemData))
            {
                switch (itemData.ProductType)
                {
                    case ProductType.DiaReward:
                        {
                            return _putAndShowItemCount[itemType] < MiniGameData.MaxGem;
                        }
                    case ProductType.BasicTicketReward:
                        {
                            return _putAndShowItemCount[itemType] < MiniGameData.MaxBasicTicket;
                        }
                    case ProductType.SpecialTicketReward:
                        {
                            return _putAndShowItemCount[itemType] < MiniGameData.MaxSpecialTicket;
                        }
                }
            }

            return true;
        }
    }
}
