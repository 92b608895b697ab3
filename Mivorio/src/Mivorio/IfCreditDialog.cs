/*
 * Credits dialog that scrolls its content upward at Speed units per second, multiplied by
 * SpeedMultiply while the fast button is held. OnShow resets the scroll position and sets the
 * limit to the content height minus the viewport height. Update advances the position each frame
 * and clamps it to that limit.
 */
namespace Mivorio
{
	using Domain;

	public class IfCreditDialog : UiDialog
	{
		/// <summary>
		/// Public, so they can be set in the inspector; with the defaults, holding the fast button
		/// scrolls at 40 × 3 = 120 units per second.
		/// </summary>
		public float Speed = 40f;
		public float SpeedMultiply = 3f;

		private UnityEngine.UI.Button _fastButton;
		private PointListener _fastButtonPointListener;
		private UnityEngine.RectTransform _creditList;
		private UnityEngine.RectTransform _contents;

		/// <summary>
		/// Scroll offset and its upper limit, both reset on each show.
		/// </summary>
		private float _curPositionY;
		private float _maxPositionY;

		private void Awake()
		{
			// header
			((UnityEngine.UI.Button)transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>()).onClick.AddListener(OnCloseButtonClick);

			// main content
			_fastButton = transform.Find("FastButton").GetComponent<UnityEngine.UI.Button>();
			_fastButton.onClick.AddListener(OnFastButtonClick);
			_fastButtonPointListener = _fastButton.GetComponent<PointListener>();

			_creditList = transform.Find("CreditList").GetComponent<UnityEngine.RectTransform>();
			_contents = transform.Find("CreditList/Viewport/Content").GetComponent<UnityEngine.RectTransform>();
		}

		public override void OnShow(object param)
		{
			UnityEngine.Debug.LogFormat("HEIGHT={0}", _creditList.rect.height);
			UnityEngine.Debug.LogFormat("HEIGHT={0}", _contents.rect.height);

			_curPositionY = 0f;
			_maxPositionY = _contents.rect.height - _creditList.rect.height;
		}

		void OnCloseButtonClick()
		{
			Hide(null);
		}

		void OnFastButtonClick()
		{
		}

		private void Update()
		{
			float speed = Speed;
			// Holding is read from PointListener.IsPressed every frame, not from the button's
			// click event.
			if (_fastButtonPointListener.IsPressed)
			{
				speed *= SpeedMultiply;
			}

			// Scaled by frame time: at 60 fps and normal speed, each frame adds about 40 / 60 ≈
			// 0.67. Once the content's end reaches the viewport, the position stays at the
			// maximum.
			_curPositionY += UnityEngine.Time.deltaTime * speed;
			if (_curPositionY > _maxPositionY)
			{
				_curPositionY = _maxPositionY;
			}

			// Only y is replaced; x and z keep their current local values.
			UnityEngine.Vector3 pos = _contents.localPosition;
			UnityEngine.Vector3 newPos = new UnityEngine.Vector3(pos.x, _curPositionY, pos.z);
			_contents.localPosition = newPos;
		}
	}
}
