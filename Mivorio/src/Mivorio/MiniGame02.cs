/*
 * Runs an 8x8 block-placement puzzle. A coroutine builds the board, offers a set of ready blocks,
 * and waits until no ready block fits anywhere or the context stops the game. Dragging a Block
 * calls back into TryPutBlock, which copies the block's filled cells onto the board, clears full
 * lines, adds score, refills the ready set and checks again for game over. The preview shown while
 * dragging uses the same coordinate conversion and fit test. Cell wraps one sprite object and
 * animates its appearance and removal. After a continue, the remaining ready blocks are discarded
 * and a bomb clears a square of the board before play resumes; at the end the score is reported
 * and GameScene is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Domain;
using Domain.MiniGame02;
using Spine.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Mivorio
{
    /// <summary>
    /// TryPutBlock is the public entry point that Block calls on drop; the rest of the board logic
    /// stays private to this class and its nested types.
    /// </summary>
    public class MiniGame02 : MonoBehaviour
    {
        /// <summary>
        /// The board is BoardSize by BoardSize cells; CellSize is the spacing in local units
        /// between neighbouring cell centres, and HalfCellSize turns a centre into an edge.
        /// </summary>
        public const int BoardSize = 8;
        public const float CellSize = 70.0f;
        public const float HalfCellSize = CellSize / 2.0f;
        
        /// <summary>
        /// One square, either on the board or inside a Block; it holds its GameObject, its current
        /// type and the local position it was created at.
        /// </summary>
        public class Cell
        {
            /// <summary>
            /// Restored after a crash animation moves the object away, so the same Cell can be
            /// filled again later.
            /// </summary>
            private Vector3 _originPos;
            private SpriteRenderer _spriteRenderer;
            public GameObject Go { get; private set;}
            public CellType Type { get; private set;}

            /// <summary>
            /// The object starts hidden; because Type is set before ChangeType runs, a None cell
            /// hits the early return and stays hidden, while any other type loads its sprite and is
            /// shown.
            /// </summary>
            public Cell(GameObject go, CellType type, Vector2 pos)
            {
                Go = go;
                Type = type;
                _originPos = pos;
                _spriteRenderer = Go.GetComponentInChildren<SpriteRenderer>();
                Go.transform.localPosition = pos;
                TweenHelper.PlayHide(Go.transform, true);
                ChangeType(type);
            }
            
            /// <summary>
            /// Non-None types load the sprite named after the lowercase type and show the object.
            /// Switching to None does nothing if the cell is already None; otherwise isCrash plays
            /// a one-second fly-off before hiding and resetting, and a plain clear just hides it.
            /// isItem picks the float-up animation instead of the tumbling arc.
            /// </summary>
            public void ChangeType(CellType type, bool isCrash = false, bool isItem = false)
            {
                if (type != CellType.None)
                {
                    _spriteRenderer.sprite = G.ResourceManager.Load<Sprite>($"Texture/MiniGame02/mini02_{type.ToString().ToLower()}");
                    TweenHelper.PlayShow(Go.transform, false);
                }
                else
                {
                    if (Type == type)
                    {
                        return;
                    }
                    
                    if (isCrash)
                    {
                        // A raised sorting order draws the flying piece above its neighbours; it
                        // goes back to 0 when the animation completes.
                        _spriteRenderer.sortingOrder = 1;
                        // Completing any running tween on the transform first keeps an earlier
                        // show or hide from acting on it during the crash movement.
                        Go.transform.DOKill(true);
                        var sequence = DOTween.Sequence().SetTarget(Go.transform);
                        if (isItem)
                        {
                            // Item cells rise 100 units over one second and fade only in the last
                            // 0.1 seconds.
                            sequence.Append(Go.transform.DOLocalMoveY(100, 1).SetRelative())
                                    .Join(_spriteRenderer.DOFade(0, 0.1f).SetDelay(0.9f));
                        }
                        else
                        {
                            // Ordinary cells fly left or right at random, over a horizontal
                            // distance of 50 to 200 units.
                            var dir = UnityEngine.Random.Range(0, 2) == 0 ? -1.0f : 1.0f;
                            var length = UnityEngine.Random.Range(50.0f, 200.0f);
                            
                            // Relative path: up 50 at a third of the distance, level at the full
                            // distance, then 200 down and 20 further out. For length 150 to the
                            // right this gives (50,50), (150,0), (170,-200).
                            Vector3[] path = {new Vector3(length / 3.0f * dir, 50, 0), 
                                              new Vector3(length * dir, 0, 0), 
                                              new Vector3(length * dir + 20.0f * dir , -200, 0)};
                            
                            // Path, full fade and a 270 degree turn in the flight direction all
                            // run together.
                            sequence.Append(Go.transform.DOPath(path, 1, PathType.CatmullRom).SetRelative())
                                    .Join(_spriteRenderer.DOFade(0, 1))
                                    .Join(Go.transform.DOLocalRotate(Vector3.forward * 270 * dir, 0.1f));
                        }
                        // Once the piece is gone, the object is hidden and its position, rotation,
                        // sorting order and color are restored, so a later ChangeType can show it
                        // again.
                        sequence.OnComplete(() =>
                        {
                            TweenHelper.PlayHide(Go.transform, true);
                            Go.transform.localPosition = _originPos;
                            Go.transform.rotation = Quaternion.identity;
                            _spriteRenderer.sortingOrder = 0;
                            _spriteRenderer.color = Color.white;
                        });
                    }
                    else
                    {
                        TweenHelper.PlayHide(Go.transform, false);
                    } 
                }
                
                // Set last, so the None check above compares against the previous type.
                Type = type;
            }

            /// <summary>
            /// Empty cells keep their scale, so only visible pieces shrink or grow.
            /// </summary>
            public void SetScale(float scale)
            {
                if (Type != CellType.None)
                {
                    Go.transform.localScale = Vector3.one * scale;    
                }
            }

            /// <summary>
            /// Sets the color to white with the given alpha; used to dim blocks that cannot be
            /// placed anywhere.
            /// </summary>
            public void SetAlpha(float value)
            {
                _spriteRenderer.color = new Color(1, 1, 1, value);
            }

            public void Destroy()
            {
                UnityEngine.Object.Destroy(Go);
            }
        }

        /// <summary>
        /// A draggable piece offered beside the board: a SizeX by SizeY grid of Cells centred on
        /// its GameObject, whose None cells are holes that do not occupy the board.
        /// </summary>
        public class Block
        {
            private Cell[,] _cells;
            private BlockData _data;
            /// <summary>
            /// The slot in the ready area that the block returns to if a drop fails.
            /// </summary>
            private Vector3 _originPos;
            /// <summary>
            /// Offset from the block centre to the centre of its top-left cell.
            /// </summary>
            private Vector3 _anchorPos;
            /// <summary>
            /// Shifts the dragged block left of the pointer; the same shift is applied when mapping
            /// the drop point and the preview point to the board.
            /// </summary>
            private Vector3 _dragGap;
            private const float _readyScale = 0.7f;
            private const float _dragDefaultGap = 245;
            private GameObject _previewBlockGo;
            
            public MiniGame02 MiniGame02 { get; private set; }
            public GameObject Go { get; set; }
            public int SizeX { get; private set; }
            public int SizeY { get; private set; }
            
            public Block(MiniGame02 miniGame02, BlockData data, Transform parent, Vector2 pos, int sizeX, int sizeY)
            {
                MiniGame02 = miniGame02;
                _data = data;
                _originPos = pos;

                Go = G.ResourceManager.Instantiate("Prefab/MiniGame/Block", parent);
                Go.transform.localPosition = _originPos;

                SizeX = sizeX;
                SizeY = sizeY;

                // Example: SizeX 3 and SizeY 2 give an anchor of (-70, 35), so cells sit at x -70,
                // 0, 70 and y 35, -35 around the centre.
                _anchorPos = new Vector2(-(SizeX - 1) * HalfCellSize, (SizeY - 1) * HalfCellSize);
                // For SizeX 3 the gap is -(245 + 70) = -315 units in x; it grows with width so
                // wider blocks stay clear of the pointer.
                _dragGap = new Vector2(-(_dragDefaultGap + HalfCellSize * (SizeX - 1)), 0);
                
                // The prefab must carry a Draggable component; its three callbacks drive the whole
                // drag cycle.
                var draggable = Go.GetComponent<Draggable>();
                draggable.OnBeginDragEvent = OnBeginDrag;
                draggable.OnDragEvent = OnDrag;
                draggable.OnEndDragEvent = OnEndDrag;
                
                // CellDatas is read row by row at index x + y * SizeX, so for SizeX 3 the cell at
                // (1, 1) is entry 4.
                _cells = new Cell[SizeX, SizeY]; 
                for (var y = 0; y < SizeY; y++)
                {
                    for (var x = 0; x < SizeX; x++)
                    {
                        var goCell = G.ResourceManager.Instantiate("Prefab/MiniGame/Cell", Go.transform);
                        var type = _data.CellDatas[x + y * SizeX];
                        var cell = new Cell(goCell, type, new Vector2(_anchorPos.x + x * CellSize, _anchorPos.y - y * CellSize));
                        _cells[x, y] = cell;
                    }
                }
            }

            /// <summary>
            /// Moving from the 0.7 ready scale to full scale while shrinking each piece to 0.8
            /// shows the block at board size with gaps between the pieces.
            /// </summary>
            public void OnBeginDrag(PointerEventData eventData)
            {
                foreach (var cell in _cells)
                {
                    cell?.SetScale(0.8f);
                }
                CreatePreviewBlock();
                Go.transform.localScale = Vector3.one;

                G.SoundManager.PlaySfx($"Sound/SfxMiniGame02/BlockGet");
            }
            
            public void OnDrag(PointerEventData eventData)
            {
                // The block follows the pointer offset by _dragGap; the preview is given the raw
                // pointer position and applies the same offsets itself.
                var pointerWorldPos = Camera.main.ScreenToWorldPoint(eventData.position);
                Go.transform.position = new Vector3(pointerWorldPos.x, pointerWorldPos.y, pointerWorldPos.z / 2) + _dragGap;
                AdjustPreviewBlock(pointerWorldPos);
            }
            
            public void OnEndDrag(PointerEventData eventData)
            {
                // Pointer plus _anchorPos plus _dragGap approximates the world position of the
                // top-left cell, which TryPutBlock maps to a board index; on success TryPutBlock
                // also destroys this block.
                var put = MiniGame02.TryPutBlock(this, (Vector3)Camera.main.ScreenToWorldPoint(eventData.position) + _anchorPos + _dragGap);
                // On a failed drop the block snaps back to its slot with full-size pieces and the
                // 0.7 ready scale.
                if (!put)
                {
                    Go.transform.localPosition = _originPos;
                    foreach (var cell in _cells)
                    {
                        cell?.SetScale(1.0f);
                    }
                    SetReadyScale();
                }
                // The preview is removed whether or not the drop succeeded.
                DestroyPreviewBlock();
            }
            
            public void SetReadyScale()
            {
                Go.transform.localScale = Vector3.one * _readyScale;
            }
            
            /// <summary>
            /// Pops the block in from zero to the ready scale with an overshoot; used when a new
            /// ready set is created.
            /// </summary>
            public void PlayReadyScale()
            {
                Go.transform.localScale = Vector3.zero;
                Go.transform.DOScale(_readyScale, 0.4f).SetEase(Ease.OutBack);
            }

            private void CreatePreviewBlock()
            {
                // The preview is a copy of the whole block parented to it, so it carries its own
                // copies of the cell objects; these copies are not tracked in _cells.
                _previewBlockGo = G.ResourceManager.Instantiate(Go, Go.transform);
                // The copy inherits the block's current scales, so the copy and each of its cells
                // are reset to one and made half transparent.
                _previewBlockGo.transform.localScale = Vector3.one;
                foreach (Transform cell in _previewBlockGo.transform)
                {
                    cell.localScale = Vector3.one;
                    var spriteRenderer = cell.GetComponentInChildren<SpriteRenderer>();
                    spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
                }
            }
            
            /// <summary>
            /// Shows the preview snapped to the board where CanPutReadyBlock allows the block's
            /// top-left cell, and hides it everywhere else.
            /// </summary>
            private void AdjustPreviewBlock(Vector3 worldPos)
            {
                if (_previewBlockGo == null)
                {
                    return;
                }
                
                MiniGame02.ConvBoardCoordinate(worldPos + _anchorPos + _dragGap, out var x, out var y);
                var canPut = MiniGame02.CanPutReadyBlock(this, x, y);
                // SetActive is called only when the visibility changes.
                if (canPut != _previewBlockGo.activeSelf)
                {
                    _previewBlockGo.SetActive(canPut);
                }

                if (canPut)
                {
                    // Subtracting _anchorPos moves from the top-left cell centre back to the block
                    // centre, so the preview's top-left piece lands on board cell (x, y).
                    _previewBlockGo.transform.position = MiniGame02.GetCellPosition(x, y) - _anchorPos;
                }
            }
            
            private void DestroyPreviewBlock()
            {
                if (_previewBlockGo == null)
                {
                    return;
                }
                UnityEngine.Object.Destroy(_previewBlockGo);
                _previewBlockGo = null;
            }

            /// <summary>
            /// No bounds check; callers loop within SizeX and SizeY.
            /// </summary>
            public Cell GetCell(int x, int y)
            {
                return _cells[x, y];
            }
            
            /// <summary>
            /// Picks one non-empty cell at random and changes its type; used to place an item. rand
            /// runs from 1 to count and drops by one for each non-empty cell, so for count 4 and
            /// rand 3 the third non-empty cell in enumeration order changes. Enumerating the 2D
            /// array changes y fastest.
            /// </summary>
            public void ChangeRandomCell(CellType type)
            {
                var count = 0;
                foreach (var cell in _cells)
                {
                    if (cell.Type != CellType.None)
                    {
                        count++;    
                    }
                }

                var rand = UnityEngine.Random.Range(0, count) + 1;
                foreach (var cell in _cells)
                {
                    if (cell.Type == CellType.None)
                    {
                        continue;
                    }
                    
                    rand--;
                    if (rand == 0)
                    {
                        cell.ChangeType(type);
                    }
                }
            }

            /// <summary>
            /// Applied to every cell, including empty ones.
            /// </summary>
            public void SetAlpha(float value)
            {
                foreach (var cell in _cells)
                {
                    cell.SetAlpha(value);
                }
            }

            /// <summary>
            /// Destroys the cell objects first, then the block object.
            /// </summary>
            public void Destroy()
            {
                foreach (var cell in _cells)
                {
                    cell?.Destroy();
                }
                UnityEngine.Object.Destroy(Go);
            }
        }
        
        private SkeletonAnimation _sandySpine;
        private Transform _boardTf;
        private Transform _readyBlocksTf;
        /// <summary>
        /// Indexed [x, y] in the placement code, with cell (x, y) at local (x * 70, -y * 70) under
        /// the board, so x runs right and y runs down.
        /// </summary>
        private Cell[,] _boardCells = new Cell[BoardSize, BoardSize];
        /// <summary>
        /// Blocks still waiting to be placed; the set is refilled only when the list becomes empty.
        /// </summary>
        private List<Block> _readyBlocks = new List<Block>();
        private IfMiniGame02DashBoard _dashBoard;
        /// <summary>
        /// Set by CheckReadyBlocksGameOver; ProcessGameInternal and ProcessSandyAnimation read it
        /// every frame.
        /// </summary>
        private bool _isGameOver;
        /// <summary>
        /// Counts completed ready sets; Config uses it to choose blocks and to decide item spawns,
        /// and it also drives the turn bonus.
        /// </summary>
        private int _turnCount = 0;
        /// <summary>
        /// How many items of each type have been put into ready blocks this game, capped by
        /// MiniGameData through IsSpawnable.
        /// </summary>
        private Dictionary<CellType, int> _spawnItemCount = new Dictionary<CellType, int>();
        /// <summary>
        /// Time of the last successful placement; drives the idle animation.
        /// </summary>
        private DateTime _lastPutTime;
        
        public int Score { get; private set; }
        public bool IsPaused { get; private set; }
        /// <summary>
        /// These properties are looked up again on every access.
        /// </summary>
        private MiniGame02Config Config => MiniGame02Config.Data;
        private MainContext.MiniGameContext MiniGameContext => G.MainContext.CurrentMiniGameContext;
        private MiniGameData MiniGameData => MiniGameData.Table.TryGet(MiniGameContext.DataId);

        /// <summary>
        /// Finds the child objects by name and the dashboard in the HUD, and seeds the three item
        /// counters that IsSpawnable reads by key.
        /// </summary>
        private void Awake()
        {
            _sandySpine = transform.Find("Sandy").GetComponent<SkeletonAnimation>();
            _boardTf = transform.Find("Board");
            _readyBlocksTf = transform.Find("ReadyBlocks");
            _dashBoard = G.UiManager.GuiHudRoot.transform.Find("DashBoard").GetComponent<IfMiniGame02DashBoard>();
            _spawnItemCount.Add(CellType.Gem, 0);
            _spawnItemCount.Add(CellType.BasicTicket, 0);
            _spawnItemCount.Add(CellType.SpecialTicket, 0);
        }

        private void Start()
        {
            StartCoroutine(ProcessGame());
        }

        /// <summary>
        /// Drives the whole session: board setup, intro, the play loop with optional continues, and
        /// the ending.
        /// </summary>
        private IEnumerator ProcessGame()
        {
            Score = 0;
            //Init Board
            for (var y = 0; y < BoardSize; y++)
            {
                for (var x = 0; x < BoardSize; x++)
                {
                    var goCell = G.ResourceManager.Instantiate("Prefab/MiniGame/Cell", _boardTf);
                    // All 64 board cells are created empty and hidden; they are reused for the
                    // whole game and only change type.
                    _boardCells[x, y] = new Cell(goCell, CellType.None, new Vector2(x * CellSize, -y * CellSize));
                }
            }
            
            // Lobby music fades to zero over two seconds and stops once the fade ends.
            G.SoundManager.SetVolume(GameConst.Data.MiniGameLobbyBgm, 0f, 2f, () =>
            {
                G.SoundManager.Stop(GameConst.Data.MiniGameLobbyBgm);
            });
            
            // IsPaused stays true through the intro fade and the enter step.
            IsPaused = true;
            yield return _dashBoard.Fadein(2f);
            G.SoundManager.PlayBgm(MiniGameData.Bgm, true);
            G.SoundManager.SetVolume(MiniGameData.Bgm, 1, 0);
            yield return MiniGameProcessor.ProcessEnterMiniGame();
            IsPaused = false;

            StartCoroutine(ProcessSandyAnimation());
            
            // Each pass offers blocks and waits for game over or a stop; it then either ends or,
            // after a continue, clears space and plays on.
            while (true)
            {
                // On the first pass this creates a set; after a continue the list has been
                // emptied, so a fresh set is made.
                CreateReadyBlock();
                // The check runs at once, so a new set that fits nowhere ends the round without
                // any input.
                CheckReadyBlocksGameOver();
                yield return ProcessGameInternal();
                // A stop, or a continue flag that is already set, leaves the loop without asking
                // whether to continue.
                if (MiniGameContext.IsStop || MiniGameContext.IsContinue)
                {
                    break;
                }

                yield return MiniGameProcessor.ProcessContinueMiniGame();
                if (MiniGameContext.IsContinue == false)
                {
                    break;
                } 
                
                // Remaining blocks are thrown away and a bomb clears a square before _isGameOver
                // is reset for the next pass.
                DestroyReadyBlockAll();
                yield return DropBomb();
                _isGameOver = false;
            }

            // The final reaction and the cheer depend on reaching MinRankScore.
            PlayAnimation(Score < MiniGameData.MinRankScore ? "cry" : "smile" );
            if (Score >= MiniGameData.MinRankScore)
            {
                G.SoundManager.PlaySfx("Sound/SfxMiniGame02/OhOhOh");
            }
            DestroyReadyBlockAll();
            G.SoundManager.SetVolume(MiniGameData.Bgm, 0, 0);
            G.SoundManager.Stop(MiniGameData.Bgm);
            // The score is reported before the dashboard fades out and GameScene is loaded.
            yield return MiniGameProcessor.ProcessStopMiniGame(Score);
            yield return _dashBoard.Fadeout(2f);
            SceneManager.LoadScene("GameScene");
        }

        /// <summary>
        /// Waits frame by frame until game over or until the context is stopped.
        /// </summary>
        private IEnumerator ProcessGameInternal()
        {
            while (!_isGameOver)
            {
                if (MiniGameContext.IsStop)
                {
                    break;
                }
                yield return null;
            }
        }
        
        /// <summary>
        /// Plays idle1 whenever more than five seconds pass without a placement, then restarts the
        /// timer, so it repeats every five idle seconds. _lastPutTime starts at its default value,
        /// so the first frame already triggers it. The loop ends at the first game over.
        /// </summary>
        private IEnumerator ProcessSandyAnimation()
        {
            while (!_isGameOver)
            {
                if ((DateTime.Now - _lastPutTime).TotalSeconds > 5)
                {
                    _lastPutTime = DateTime.Now;
                    PlayAnimation("idle1");
                }
                yield return null;
            }
        }
        
        /// <summary>
        /// Creates a new ready set only when none remain and returns whether it did; TryPutBlock
        /// uses that return value to count a turn.
        /// </summary>
        private bool CreateReadyBlock()
        {
            if (_readyBlocks.Count > 0)
            {
                return false;
            }

            var blockDataList = Config.PickBlockDataList(_turnCount);
            for (var i = 0; i < blockDataList.Count; i++)
            {
                var data = blockDataList[i];
                // Index 0 is placed at y 200, index 1 at 0, and any later index at -200.
                var pos = new Vector2(0, i == 1 ? 0 : i == 0 ? 200 : -200);
                // ColSize becomes the block's width and RowSize its height.
                var block = new Block(this, data, _readyBlocksTf, pos, data.ColSize, data.RowSize);
                block.PlayReadyScale();
                _readyBlocks.Add(block);
            }
            return true;
        }
        
        private void DestroyReadyBlock(Block block)
        {
            block.Destroy();
            _readyBlocks.Remove(block);
        }

        private void DestroyReadyBlockAll()
        {
            foreach (var block in _readyBlocks)
            {
                block.Destroy();
            }
            _readyBlocks.Clear();
        }
        
        /// <summary>
        /// Clears every completely filled line, grants the items in it, adds the line bonus, and
        /// returns the number of cells cleared.
        /// </summary>
        private int CleaningMatchBlock()
        {
            var colBlocks = ListPool<int>.Get();
            var rowBlocks = ListPool<int>.Get();

            //Init cleaning list
            for (var x = 0; x < BoardSize; x++)
            {
                // The first pass reads _boardCells[y, x] with x fixed as the second index, so it
                // finds full lines along the first index; the second pass finds full lines along
                // the second index. Together they cover both directions.
                var add = true;
                for (var y = 0; y < BoardSize; y++)
                {
                    if (_boardCells[y, x].Type == CellType.None)
                    {
                        add = false;
                    }
                }
                if (add)
                {
                    colBlocks.Add(x);
                }
            }
            for (var y = 0; y < BoardSize; y++)
            {
                var add = true;
                for (var x = 0; x < BoardSize; x++)
                {
                    if (_boardCells[y, x].Type == CellType.None)
                    {
                        add = false;
                    }
                }
                if (add)
                {
                    rowBlocks.Add(y);
                }
            }
            
            //Cleaning
            var destroyCount = 0;
            // All full lines are found before any is cleared, so a cell where a full row crosses a
            // full column still counts toward both lines.
            if (colBlocks.Count > 0)
            {
                foreach (var index in colBlocks)
                {
                    for (var y = 0; y < BoardSize; y++)
                    {
                        // The item is granted before the type changes, because ChangeType sets it
                        // to None.
                        GiveItem(_boardCells[y, index].Type);
                        // Item types, Gem and above, float up; others tumble away. A crossing cell
                        // is already None on the second pass, so ChangeType returns early, but
                        // destroyCount still counts it again.
                        _boardCells[y, index].ChangeType(CellType.None, true, _boardCells[y, index].Type >= CellType.Gem);
                        destroyCount++;
                    }
                    G.SoundManager.PlaySfx("Sound/SfxMiniGame02/BlockCrash");
                }
            }
            
            if (rowBlocks.Count > 0)
            {
                foreach (var index in rowBlocks)
                {
                    for (var x = 0; x < BoardSize; x++)
                    {
                        GiveItem(_boardCells[index, x].Type);
                        _boardCells[index, x].ChangeType(CellType.None, true, _boardCells[index, x].Type >= CellType.Gem);
                        destroyCount++;
                    }
                    G.SoundManager.PlaySfx("Sound/SfxMiniGame02/BlockCrash");
                }
            }

            // Example: clearing one row and one column gives totalBlocks 2, plays LineCrash2, and
            // adds GetLineBonusScore(2) on top of the cells counted in destroyCount.
            var totalBlocks = colBlocks.Count + rowBlocks.Count;
            if (totalBlocks > 0)
            {
                Score += Config.GetLineBonusScore(totalBlocks);
                PlayAnimation("smile");
                G.SoundManager.PlaySfx($"Sound/SfxMiniGame02/OhOhOh");
                G.SoundManager.PlaySfx($"Sound/SfxMiniGame02/LineCrash{(totalBlocks == 1 ? "1" : "2")}");
            }
            
            // Both pooled lists are returned to the pool.
            ListPool<int>.Release(rowBlocks);
            ListPool<int>.Release(colBlocks);
            return destroyCount;
        }
        
        /// <summary>
        /// Continue reward: flies a bomb to the most crowded quarter of the board and clears a
        /// square of cells there.
        /// </summary>
        private IEnumerator DropBomb()
        {
            // Counts filled cells per quarter: 0 is x < 4 and y < 4 (top left on screen), 1 is
            // bottom left, 2 is top right, 3 is bottom right.
            var blockCount = new int[4];
            
            for (var y = 0; y < BoardSize; y++)
            {
                for (var x = 0; x < BoardSize; x++)
                {
                    if (_boardCells[x, y].Type == CellType.None)
                    {
                        continue;
                    }

                    if (x < BoardSize / 2)
                    {
                        if (y < BoardSize / 2)
                        {
                            blockCount[0]++;
                        }
                        else
                        {
                            blockCount[1]++;
                        }
                    }
                    else
                    {
                        if (y < BoardSize / 2)
                        {
                            blockCount[2]++;
                        }
                        else
                        {
                            blockCount[3]++;
                        }
                    }
                }
            }

            int startX = 0, startY = 0;
            // The square is clamped to the board size.
            var bombSize = Mathf.Min(Config.ContinueBombSize, BoardSize);
            // A quarter is chosen only when its count is strictly above all three others; any tie
            // falls through to the centre.
            if (blockCount[0] > blockCount[1] && blockCount[0] > blockCount[2] && blockCount[0] > blockCount[3])
            {
                startX = 0;
                startY = 0;
            }
            else if (blockCount[1] > blockCount[0] && blockCount[1] > blockCount[2] && blockCount[1] > blockCount[3])
            {
                startX = 0;
                startY = BoardSize - bombSize;
            }
            else if (blockCount[2] > blockCount[0] && blockCount[2] > blockCount[1] && blockCount[2] > blockCount[3])
            {
                startX = BoardSize - bombSize;
                startY = 0;
            }
            else if (blockCount[3] > blockCount[0] && blockCount[3] > blockCount[1] && blockCount[3] > blockCount[2])
            {
                startX = BoardSize - bombSize;
                startY = BoardSize - bombSize;
            }
            else
            {
                // Centre example: bombSize 3 gives a start of 4 - 1 = 3 and clears indices 3 to 5;
                // for quarter 3 it starts at 8 - 3 = 5 and clears 5 to 7.
                startX = BoardSize / 2 - bombSize / 2;
                startY = BoardSize / 2 - bombSize / 2;
            }
            
            var startPos = new Vector3(-1000, -500, 0);
            // Aims at the middle cell of the square, shifted half a cell left.
            var goalPos = GetCellPosition(startX + bombSize / 2, startY + bombSize / 2) - new Vector3(HalfCellSize, 0, 0);
            Vector3[] pathPos = {startPos, new Vector3(-250, 250, 0), new Vector3(0, 100, 0)};
            var bombGo = G.ResourceManager.Instantiate("Prefab/MiniGame/Bomb", transform);
            bombGo.transform.position = startPos;
            // Starts at triple size and shrinks to 1 during the two-second arc.
            bombGo.transform.localScale = Vector3.one * 3.0f;
            bombGo.GetComponent<TrailRenderer>().sortingOrder = 1;
            G.SoundManager.PlaySfx("Sound/SfxMiniGame01/GoalNotice");
            GameObject dustFxGo = null;
            
            // Sixteen 45 degree steps of 0.125 seconds spin the bomb two full turns over the same
            // two seconds as the path. The coroutine waits until the whole sequence is done,
            // including the one-second dust interval.
            yield return DOTween.Sequence()
                                .SetTarget(bombGo.transform)
                                .Append(bombGo.transform.DOPath(pathPos, 2, PathType.CatmullRom).SetEase(Ease.OutCubic))
                                .Join(bombGo.transform.DOLocalRotate(Vector3.forward * 45f, 0.125f, RotateMode.Fast).SetLoops(16, LoopType.Incremental).SetEase(Ease.Linear))
                                .Join(bombGo.transform.DOScale(1.0f, 2).SetEase(Ease.OutCubic))
                                .Append(bombGo.transform.DOMove(goalPos, 0.5f))
                                .AppendCallback(() =>
                                {
                                    // Bomb clears call ChangeType without GiveItem, so item cells
                                    // inside the square give no reward.
                                    for (var y = startY; y < startY + bombSize; y++)
                                    {
                                        for (var x = startX; x < startX + bombSize; x++)
                                        {
                                            _boardCells[x, y].ChangeType(CellType.None, true);
                                        }
                                    }

                                    dustFxGo = G.ResourceManager.Instantiate("Prefab/MiniGame/Dust", transform);
                                    dustFxGo.transform.position = goalPos;
                                    // The dust is placed at the goal and then lowered by 150 local
                                    // units.
                                    dustFxGo.transform.localPosition += Vector3.down * 150;
                                    G.SoundManager.PlaySfx("Sound/Sfx/Demolish");
                                    GameObject.Destroy(bombGo);
                                })
                                .AppendInterval(1.0f)
                                .OnComplete(() =>
                                {
                                    GameObject.Destroy(dustFxGo);
                                })
                                .WaitForCompletion();
        }

        /// <summary>
        /// Types ordered before Gem are ignored; each item type adds one to its own reward counter
        /// for this game without waiting for a reply, and plays a sound named after the type.
        /// </summary>
        private void GiveItem(CellType type)
        {
            if ((int)type < (int)CellType.Gem)
            {
                return;
            }
            
            switch (type)
            {
                case CellType.Gem:
                    G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 1, 0, 0);
                    break;
                case CellType.BasicTicket:
                    G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 0, 1, 0);
                    break;
                case CellType.SpecialTicket:
                    G.User.WithNoReply().IncMiniGameReward(MiniGameContext.GameId, 0, 0, 1);
                    break;
            }
            G.SoundManager.PlaySfx($"Sound/Sfx/{type}");
        }

        /// <summary>
        /// Only the three item types can spawn, each while its count is below its MiniGameData cap.
        /// </summary>
        private bool IsSpawnable(CellType type)
        {
            switch (type)
            {
                case CellType.Gem:
                    return _spawnItemCount[type] < MiniGameData.MaxGem;
                case CellType.BasicTicket:
                    return _spawnItemCount[type] < MiniGameData.MaxBasicTicket;
                case CellType.SpecialTicket:
                    return _spawnItemCount[type] < MiniGameData.MaxSpecialTicket;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Types not seeded in Awake are ignored rather than added.
        /// </summary>
        private void IncreaseItemCount(CellType type)
        {
            if (!_spawnItemCount.ContainsKey(type))
            {
                return;
            }
            
            _spawnItemCount[type]++;
        }
        
        /// <summary>
        /// Resets the skeleton, plays the named animation once, then queues idle0 looping on the
        /// same track.
        /// </summary>
        private void PlayAnimation(string aniName)
        {
            _sandySpine.Skeleton.SetToSetupPose();
            _sandySpine.AnimationState.ClearTracks();
            _sandySpine.AnimationState.SetAnimation(0, aniName, false);
            _sandySpine.AnimationState.AddAnimation(0, "idle0", true, 0);
        }

        /// <summary>
        /// Tests whether the block fits with its top-left cell at board (ix, iy). Checking the two
        /// opposite corners is enough to keep the whole rectangle on the board. Only pieces that
        /// land on filled board cells prevent a fit; the block's empty cells may lie on filled
        /// cells.
        /// </summary>
        private bool CanPutReadyBlock(Block block, int ix, int iy)
        {
            if (!IsValidPos(ix, iy) || !IsValidPos(ix + block.SizeX - 1, iy + block.SizeY - 1))
            {
                return false;
            }
            
            for (var y = 0; y < block.SizeY; y++)
            {
                for (var x = 0; x < block.SizeX; x++)
                {
                    var dstCell = _boardCells[x + ix, y + iy];
                    var srcCell = block.GetCell(x, y);
                    if (dstCell.Type != CellType.None && srcCell.Type != CellType.None)
                    {
                        return false;
                    } 
                }
            }
            return true;
        }
        
        private void CheckReadyBlocksGameOver()
        {
            // Tries all 64 origins for every ready block and dims any block that fits nowhere to
            // half alpha. Game over is set only when no block fits; an empty list also counts as
            // game over.
            var gameOver = true;
            foreach (var rb in _readyBlocks)
            {
                var putable = false;
                for (var iy = 0; iy < BoardSize; iy++)
                {
                    for (var ix = 0; ix < BoardSize; ix++)
                    {
                        if (CanPutReadyBlock(rb, ix, iy))
                        {
                            putable = true;
                            gameOver = false;
                        }
                    }
                }
                rb.SetAlpha(putable ? 1.0f : 0.5f);
            }
            _isGameOver = gameOver;
        }

        private bool IsValidPos(int x, int y)
        {
            return x >= 0 && x < BoardSize && y >= 0 && y < BoardSize;
        }
        
        /// <summary>
        /// Maps a world point to board indices. The board origin is the centre of cell (0, 0), so
        /// leftTop is that cell's outer corner. With the board at (0, 0), the point (100, -40)
        /// gives x = floor(135 / 70) = 1 and y = floor(75 / 70) = 1. Points left of or above the
        /// board give negative indices, which IsValidPos rejects.
        /// </summary>
        private void ConvBoardCoordinate(Vector3 worldPos, out int x, out int y)
        {
            var leftTop = new Vector2(_boardTf.position.x - HalfCellSize, _boardTf.position.y + HalfCellSize);
            x = Mathf.FloorToInt((worldPos.x - leftTop.x) / CellSize);
            y = Mathf.FloorToInt((leftTop.y - worldPos.y) / CellSize);
        }

        /// <summary>
        /// The indices must be on the board.
        /// </summary>
        private Vector3 GetCellPosition(int x, int y)
        {
            return _boardCells[x, y].Go.transform.position;
        }
        
        /// <summary>
        /// Handles a drop; returns false with no changes if the block does not fit at the mapped
        /// cell.
        /// </summary>
        public bool TryPutBlock(Block block, Vector3 worldPos)
        {
            ConvBoardCoordinate(worldPos, out var x, out var y);
            if (!CanPutReadyBlock(block, x, y))
            {
                return false;
            }
            
            // Each placed piece scores one point; the block's empty cells leave the board
            // untouched.
            for (var iy = 0; iy < block.SizeY; iy++)
            {
                for (var ix = 0; ix < block.SizeX; ix++)
                {
                    var srcCell = block.GetCell(ix, iy);
                    if (srcCell.Type != CellType.None)
                    {
                        _boardCells[ix + x, iy + y].ChangeType(srcCell.Type);
                        Score++;
                    } 
                }
            }
            // The block is removed before lines are cleared and before the refill, so
            // CreateReadyBlock finds the list empty after the last block of a set.
            DestroyReadyBlock(block);

            var destroyCount = CleaningMatchBlock();
            Score += destroyCount;

            // A turn ends only when a whole ready set has been used. With RewardTurnInterval 5,
            // turns 5, 10 and 15 add RewardTurnBonusScore.
            if (CreateReadyBlock())
            {
                _turnCount++;
                if (_turnCount % Config.RewardTurnInterval == 0)
                {
                    Score += Config.RewardTurnBonusScore;
                }
                
                if (Config.IsItemSpawn(_turnCount))
                {
                    // An item goes into a random cell of a random block from the new set, and only
                    // while that item type is under its cap.
                    var itemData = Config.PickItemData();
                    if (IsSpawnable(itemData.Type))
                    {
                        var index = UnityEngine.Random.Range(0, _readyBlocks.Count);
                        _readyBlocks[index].ChangeRandomCell(itemData.Type);
                        IncreaseItemCount(itemData.Type);
                    }
                }
            }

            //GameOver Check
            CheckReadyBlocksGameOver();
            // Each successful put restarts the five-second idle timer.
            _lastPutTime = DateTime.Now;
            G.SoundManager.PlaySfx("Sound/SfxMiniGame02/BlockPut");
            return true;
        }
    }
}
