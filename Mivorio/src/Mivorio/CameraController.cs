/*
 * Pans and zooms the main camera over a rectangular content area from touch input, much like a
 * scroll view. Update reads touches each frame: one finger drags through SetTouchBegan and
 * SetTouchMoved, and two fingers pinch-zoom through SetZoomScale, which only sets a target
 * orthographic size that Update then eases toward. LateUpdate recomputes the view and content
 * bounds. Once the finger is lifted it applies inertia, elastic pull-back or clamping, sharing
 * _velocity, _dragging and _prevPosition with the drag code. CaptureScreenshot runs a coroutine
 * that returns a captured texture through a callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Domain;

namespace Mivorio
{
    public class CameraController : MonoBehaviour
    {
        /// <summary>
        /// Only its size is used: UpdateBounds centres the content bounds on the origin with this
        /// size. On any axis where the content is smaller than the view, UpdateBounds widens it to
        /// the view.
        /// </summary>
        public Rect ContentRect { get; set; }
        /// <summary>
        /// When true, open modal dialogs no longer freeze the camera in Update.
        /// </summary>
        public bool IsIgnoreModalBlock { get; set; }

        private Bounds _contentBounds;
        private Bounds _viewBounds;
        /// <summary>
        /// Pan speed in local units per second. It is estimated while dragging and decayed after
        /// release in LateUpdate, whose per-axis loop only touches x and y.
        /// </summary>
        private Vector3 _velocity;

        /// <summary>
        /// Used as a Lerp rate: each frame a drag covers Time.deltaTime*10 of the remaining
        /// distance to its target, about a sixth at 60 fps.
        /// </summary>
        private float _moveSpeed = 10.0f;

        private MovementType _movementType = MovementType.Clamped;

        enum MovementType
        {
            Elastic,
            Clamped,
        }

        private float _elasticity = 0.1f;
        private bool _inertia = true;
        /// <summary>
        /// Fraction of inertia velocity left after one second, because velocity is multiplied by
        /// 0.01^deltaTime. A speed of 500 falls to 5 after one second and is zeroed once it drops
        /// under 1.
        /// </summary>
        private float _decelerationRate = 0.01f;

        private bool _dragging;

        /// <summary>
        /// Touch position at drag start, shifted by half the content size. Only its difference from
        /// later touch positions is used, so the shift cancels out while the content size stays the
        /// same.
        /// </summary>
        private Vector3 _pointerStartLocalCursor = Vector3.zero;
        private Vector3 _contentStartPosition = Vector3.zero;

        private Vector3 _prevPosition = Vector3.zero;

        private ForceZoomType _forceZoomType;
        /// <summary>
        /// Camera size captured in Start; SetZoomScale divides it by the zoom scale, so an original
        /// size of 6 at scale 1.5 targets 4.
        /// </summary>
        private float _orthographicSizeOrig;
        private float _orthographicSizeTarget;
        /// <summary>
        /// Zoom scale runs from 1.0 to 1.5; a larger scale means a smaller orthographic size, so a
        /// closer view.
        /// </summary>
        const float _zoomMin = 1.0f;
        const float _zoomMax = 1.5f;
        private float _zoomScale = 1.0f;
        public float ZoomScale {
            get {
                return _zoomScale;
            }
        }
        /// <summary>
        /// Zoom change per pixel of pinch distance: spreading two fingers 20 pixels further apart
        /// raises the scale by 0.1.
        /// </summary>
        private float _zoomSpeed = 5f*0.001f;

        private enum ForceZoomType {
            None,
            In,
            Out,
        }

        /// <summary>
        /// Bounds are computed here so the drag math has sizes before the first LateUpdate runs.
        /// </summary>
        void Start()
        {
            _orthographicSizeOrig = Camera.main.orthographicSize;
            _orthographicSizeTarget = _orthographicSizeOrig;

            UpdateBounds();
        }

        void Update()
        {
            // The tutorial also locks the camera here.
            if( G.MainContext == null ||
                G.UserContext == null ||
                G.UserContext.IsTutorial() )
            {
                // 게임이 아직 로드 전일 때 잠금
                return;
            }

            // While any modal is open, an active drag is cancelled and the two-finger block
            // overlay is hidden so it cannot stay up under the dialog. Nothing else runs this
            // frame.
            if( !IsIgnoreModalBlock && G.UiManager.GetModalCount() > 0 )
            {
                _dragging = false;

                if( G.UiManager.GuiBlockRoot.activeSelf == true )
                {
                    G.UiManager.HideBlock(false);
                }

                return;
            }

            if( Input.touchCount > 0 )
            {
                try
                {
                    // At normal zoom, a touch is left to the UI when the selected object sits on
                    // the UI layer; when zoomed in, the camera still handles it. Any exception
                    // here is rethrown wrapped with a fixed message.
                    if( EventSystem.current.currentSelectedGameObject != null &&
                        EventSystem.current.currentSelectedGameObject.layer == LayerMask.NameToLayer("UI") &&
                        _zoomScale == 1.0f )
                    {
                        return;
                    }
                }
                catch( Exception e )
                {
                    throw new Exception("CameraController 3", e);
                }
            }

            // Forced zoom eases toward the limit at Time.deltaTime*10 per frame. It snaps to the
            // exact limit once within a small margin, which ends the forced mode, because Lerp
            // alone would only ever approach the limit.
            if( _forceZoomType != ForceZoomType.None )
            {
                if( _forceZoomType == ForceZoomType.In )
                {
                    SetZoomScale(Mathf.Lerp(_zoomScale, _zoomMax, Time.deltaTime*10.0f));
                    if( _zoomScale >= _zoomMax-0.0015f ) {
                        SetZoomScale(_zoomMax);
                        _forceZoomType = ForceZoomType.None;
                    }
                }
                else if( _forceZoomType == ForceZoomType.Out )
                {
                    SetZoomScale(Mathf.Lerp(_zoomScale, _zoomMin, Time.deltaTime*10.0f));
                    if( _zoomScale <= _zoomMin+0.001f ) {
                        SetZoomScale(_zoomMin);
                        _forceZoomType = ForceZoomType.None;
                    }
                }
            }

            // touch block
            UiManager uiManager = G.UiManager;
            // A second finger raises the GUI block overlay so a pinch does not reach the UI; the
            // overlay is hidden as soon as no finger touches.
            if( uiManager != null && uiManager.GuiBlockRoot != null )
            {
                if( Input.touchCount > 0 )
                {
                    if( Input.touchCount == 2 && uiManager.GuiBlockRoot.activeSelf == false )
                    {
                        uiManager.ShowBlock(false);
                    }
                }
                else if( uiManager.GuiBlockRoot.activeSelf == true )
                {
                    uiManager.HideBlock(false);
                }
            }

            // Only the Began, Moved and Ended phases are handled; other phases do nothing this
            // frame.
            if( Input.touchCount == 1 )
            {
                Touch touch = Input.GetTouch(0);
                if( touch.phase == TouchPhase.Began )
                {
                    SetTouchBegan( touch.position );
                }
                else if( touch.phase == TouchPhase.Moved )
                {
                    SetTouchMoved( touch.position );
                }
                else if( touch.phase == TouchPhase.Ended )
                {
                    SetTouchEnded();
                }
            }
            else if( Input.touchCount == 2 )
            {
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // Pinching only acts while already zoomed in and is ignored at scale 1. The change
                // is how much the finger distance shrank since last frame, so spreading fingers
                // gives a negative difference and a larger scale. A result at or below 1.1 snaps
                // to 1: at scale 1.2, fingers moving 20 pixels closer give 1.1, which becomes 1.
                if( _zoomScale != 1.0f )
                {
                    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;

                    SetZoomScale(Mathf.Clamp(_zoomScale - deltaMagnitudeDiff*_zoomSpeed, _zoomMin, _zoomMax));
                    if( _zoomScale <= 1.1f ) {
                        SetZoomScale(1.0f);
                    }
                }
            }

            // With no fingers down, a scale under 1 eases back toward the minimum; the rate works
            // out to Time.deltaTime*50.
            if( Input.touchCount == 0 && _zoomScale < 1.0f ) {
                SetZoomScale(Mathf.Lerp(_zoomScale, _zoomMin, Time.deltaTime*_zoomSpeed * 10000.0f));
            }

            // Mathf.Lerp clamps its t to 0..1, and Time.time counts seconds since startup, so
            // after the first second this assigns the target directly.
            if( Camera.main.orthographicSize != _orthographicSizeTarget ) {
                Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, _orthographicSizeTarget, Time.time);
            }
        }

        /// <summary>
        /// The zoom changes only through this method, which keeps _orthographicSizeTarget in step.
        /// UpdateBounds also uses _zoomScale to shrink the view: a 1280-wide reference resolution
        /// becomes an 853-wide view at 1.5.
        /// </summary>
        void SetZoomScale(float zoomScale) {
            _zoomScale = zoomScale;
            _orthographicSizeTarget = _orthographicSizeOrig / _zoomScale;
        }

        /// <summary>
        /// Records where the drag started. SetTouchMoved measures every later position against
        /// these two values, not against the previous frame.
        /// </summary>
        void SetTouchBegan(Vector2 position)
        {
            _pointerStartLocalCursor = new Vector3(position.x - _contentBounds.size.x / 2.0f, position.y - _contentBounds.size.y / 2.0f, transform.localPosition.z);
            _contentStartPosition = transform.localPosition;
        }

        void SetTouchMoved(Vector2 position)
        {
            Vector3 pointerCursor = new Vector3(position.x - _contentBounds.size.x / 2.0f, position.y - _contentBounds.size.y / 2.0f, transform.localPosition.z);
            // The camera moves opposite to the finger: dragging 50 to the right gives a delta of
            // -50 on x.
            Vector3 deltaMove = _pointerStartLocalCursor - pointerCursor;
            Vector3 contentPos = _contentStartPosition + deltaMove;
            // Offset is the correction that would bring the target back inside the content bounds.
            // Clamped mode adds it in full; Elastic mode adds it and then takes back a rubber-band
            // share, so the view partly overshoots.
            Vector3 offset = CalculateOffset(contentPos - transform.localPosition);
            contentPos += offset;

            if( _movementType == MovementType.Elastic )
            {
                if( offset.x != 0 )
                    contentPos.x = contentPos.x - RubberDelta(offset.x, _viewBounds.size.x);
                if( offset.y != 0 )
                    contentPos.y = contentPos.y - RubberDelta(offset.y, _viewBounds.size.y);
            }

            transform.localPosition = Vector3.Lerp(transform.localPosition, new Vector3(contentPos.x, contentPos.y, transform.localPosition.z), Time.deltaTime*_moveSpeed);

            // Tells LateUpdate to skip inertia and elastic return and to sample the drag velocity
            // instead.
            _dragging = true;
        }

        void SetTouchEnded()
        {
            _dragging = false;
        }

        /// <summary>
        /// Runs after Update, so it sees this frame's drag position. It uses unscaled time, so
        /// panning is unaffected by the game's time scale.
        /// </summary>
        protected virtual void LateUpdate()
        {
            UpdateBounds();

            float deltaTime = Time.unscaledDeltaTime;
            // With a zero delta, this is how far the content currently lies outside the view. If
            // it is zero and nothing is moving, the whole release step is skipped.
            Vector3 offset = CalculateOffset(Vector3.zero);

            if( !_dragging &&
                (offset != Vector3.zero || _velocity != Vector3.zero) )
            {
                Vector3 position = transform.localPosition;
                // Only x and y are processed; z keeps the camera depth. An out-of-bounds Elastic
                // axis springs back with SmoothDamp over _elasticity seconds, other axes coast on
                // inertia, and with inertia off the velocity is dropped.
                for( int i = 0; i < 2; i++ )
                {
                    if( _movementType == MovementType.Elastic &&
                        offset[i] != 0 )
                    {
                        float speed = _velocity[i];
                        position[i] = Mathf.SmoothDamp(transform.localPosition[i], transform.localPosition[i] + offset[i], ref speed, _elasticity, Mathf.Infinity, deltaTime);
                        // Tiny speeds are zeroed so the spring and the coasting come to a definite
                        // stop instead of creeping on.
                        if( Mathf.Abs(speed) < 1f ) {
                            speed = 0.0f;
                        }
                        _velocity[i] = speed;
                    }
                    else if( _inertia )
                    {
                        _velocity[i] *= Mathf.Pow(_decelerationRate, deltaTime);
                        if( Mathf.Abs(_velocity[i]) < 1f ) {
                            _velocity[i] = 0.0f;
                        }
                        position[i] += _velocity[i] * deltaTime;
                    }
                    else
                    {
                        _velocity[i] = 0.0f;
                    }
                }

                // At zoom 1 with no velocity the position is not written, so an offset alone does
                // not move the camera. Clamped mode removes any overshoot this step produced.
                if( _velocity != Vector3.zero || _zoomScale > 1.0f )
                {
                    if( _movementType == MovementType.Clamped )
                    {
                        offset = CalculateOffset(position - transform.localPosition);
                        position += offset;
                    }
                    transform.localPosition = position;
                }
            }

            if( _dragging && _inertia )
            {
                // Drag velocity is the per-second position change since last frame, blended in at
                // deltaTime*10 so one jerky frame does not dominate the release speed.
                Vector3 newVelocity = (transform.localPosition - _prevPosition) / deltaTime;
                _velocity = Vector3.Lerp(_velocity, newVelocity, deltaTime * 10);
            }

            // The baseline only moves when the camera moved, so a still frame gives zero drag
            // velocity next time.
            if( transform.localPosition != _prevPosition )
            {
                UpdatePrevData();
            }
        }

        void UpdatePrevData()
        {
            _prevPosition = transform.localPosition;
        }

        /// <summary>
        /// Returns at once; the texture arrives later through resultCallback, which is skipped when
        /// null.
        /// </summary>
        public void CaptureScreenshot(TextureFormat format, Action<Texture2D> resultCallback)
        {
            StartCoroutine(ProcessCaptureScreenshot(format, resultCallback));
        }

        /// <summary>
        /// Rubber-band distance for an overshoot: it grows with the overshoot but never reaches
        /// viewSize. An overshoot of 100 in a 1000-wide view gives 1000*(1-1/1.055), about 52, so
        /// the view stays about 52 past the edge instead of 100.
        /// </summary>
        static float RubberDelta(float overStretching, float viewSize)
        {
            return (1 - (1 / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1))) * viewSize * Mathf.Sign(overStretching);
        }

        void UpdateBounds()
        {
            // The view is centred on the negated camera position and shrinks as zoom grows. The
            // content is centred on the origin and then widened per axis to at least the view
            // size, so the offset checks never see content narrower than the view.
            _viewBounds = new Bounds(-transform.localPosition, G.UiManager.ReferenceResolution / _zoomScale);
            _contentBounds = new Bounds(new Vector2(0, 0), ContentRect.size);

            Vector3 contentSize = _contentBounds.size;
            Vector3 contentPos = _contentBounds.center;
            InternalUpdateBounds(ref _viewBounds, ref contentSize, ref contentPos);
            _contentBounds.size = contentSize;
            _contentBounds.center = contentPos;
        }

        internal static void InternalUpdateBounds(ref Bounds viewBounds, ref Vector3 contentSize, ref Vector3 contentPos)
        {
            // Only the size grows; contentPos is passed by reference but left unchanged. A view of
            // 853x480 and content of 800x600 give content of 853x600.
            Vector3 delta = viewBounds.size - contentSize;

            // Adjust content so that content bounds are bigger than view bounds if needed.
            if( delta.x > 0 )
            {
                contentSize.x = viewBounds.size.x;
            }
            if( delta.y > 0 )
            {
                contentSize.y = viewBounds.size.y;
            }
        }

        Vector3 CalculateOffset(Vector3 delta)
        {
            return InternalCalculateOffset(ref _viewBounds, ref _contentBounds, ref delta);
        }

        /// <summary>
        /// Shifts the content by delta and returns the move that would put the breached edge back.
        /// On x the left edge is checked first and on y the top edge first, so there is at most one
        /// correction per axis. A view min x of -400 and a shifted content min x of -350 give
        /// offset x -50.
        /// </summary>
        internal static Vector3 InternalCalculateOffset(ref Bounds viewBounds, ref Bounds contentBounds, ref Vector3 delta)
        {
            Vector3 offset = Vector3.zero;

            Vector3 min = contentBounds.min;
            Vector3 max = contentBounds.max;

            min.x += delta.x;
            max.x += delta.x;
            if( min.x > viewBounds.min.x )
            {
                offset.x = viewBounds.min.x - min.x;
            }
            else if( max.x < viewBounds.max.x )
            {
                offset.x = viewBounds.max.x - max.x;
            }

            min.y += delta.y;
            max.y += delta.y;
            if( max.y < viewBounds.max.y )
            {
                offset.y = viewBounds.max.y - max.y;
            }
            else if( min.y > viewBounds.min.y )
            {
                offset.y = viewBounds.min.y - min.y;
            }

            return offset;
        }

        IEnumerator ProcessCaptureScreenshot(TextureFormat format, Action<Texture2D> resultCallback)
        {
            // A ScreenCapturer is added to the main camera for this one shot, and a frame passes
            // before Shoot is called. The component is destroyed after the callback.
            var capturer = Camera.main.gameObject.AddComponent(typeof(ScreenCapturer)) as ScreenCapturer;

            yield return null;

            capturer.Shoot(Camera.main, null, format);
            // Polls every frame until the capturer has a texture; the coroutine stays suspended if
            // none arrives.
            yield return new WaitUntil(() => capturer.Texture != null);

            if( resultCallback != null )
            {
                resultCallback(capturer.Texture);
            }

            Destroy(capturer);
        }
    }
}
