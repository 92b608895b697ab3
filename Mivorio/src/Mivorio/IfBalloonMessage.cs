/*
 * Drives a clickable UI balloon that shows either an icon sprite or localized text, sizes itself
 * to that content, and animates with DOTween. Once Awake has cached the child widgets, SetIcon or
 * SetText fills the balloon and usually calls Show. Show grows the Y scale from the zero that
 * OnEnable sets, and Hide shrinks it back. Clicks go to whichever callback the latest Set call
 * stored.
 */
#region Header
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
#endregion Header

namespace Mivorio
{
	public class IfBalloonMessage : MonoBehaviour
	{
		private RectTransform _rectTf;

		private Image _icon;

		private TextLocalizer _messageText;

		private Button _button;

		private Action _onClickCallback;

		private void Awake()
		{
			_rectTf = GetComponent<RectTransform>();
			_icon = transform.Find("Icon").GetComponent<Image>();
			_messageText = transform.Find("Text").GetComponent<TextLocalizer>();
			_button = transform.Find("Button").GetComponent<Button>();
		}

		private void OnEnable()
		{
			_button.onClick.AddListener(OnButtonClick);
			// Each enable raises the balloon another 10 units.
			transform.localPosition += Vector3.up * 10f;
			// Collapsing Y scale lets Show pop the balloon open from zero.
			transform.localScale = new Vector3(1f, 0f, 1f);
		}

		private void OnDisable()
		{
			_button.onClick.RemoveAllListeners();
		}

		private void OnButtonClick()
		{
			if (_onClickCallback != null)
			{
				_onClickCallback();
			}
		}

		public void Shake(float delay = 0f)
		{
			// Three 1.3/1.0 pulses at 0.3s each take 1.8s after the delay. Targeting the transform
			// lets the DOKill in Show and Hide cancel it.
			DOTween.Sequence().SetTarget(transform).AppendInterval(delay)
				.Append(transform.DOScale(1.3f, 0.3f))
				.Append(transform.DOScale(1.0f, 0.3f))
				.Append(transform.DOScale(1.3f, 0.3f))
				.Append(transform.DOScale(1.0f, 0.3f))
				.Append(transform.DOScale(1.3f, 0.3f))
				.Append(transform.DOScale(1.0f, 0.3f))
				.AppendInterval(0.05f);
		}

		public void SetIcon(string path, Action clickCallback
			, bool isShow = true, bool isBalloonIcon = true)
		{
			_icon.gameObject.SetActive(true);
			_messageText.gameObject.SetActive(false);

			_icon.sprite = G.ResourceManager.Load<Sprite>(path);
			_icon.SetNativeSize();

			_onClickCallback = clickCallback;
			if (isShow)
			{
				Show();
			}
			if (isBalloonIcon)
			{
				// A 64x64 sprite gives an 84x84 balloon.
				_rectTf.sizeDelta = _icon.sprite.textureRect.size
					+ new Vector2(20f, 20f);
			}
			else
			{
				// Uses the balloon's own background sprite size instead.
				_rectTf.sizeDelta = GetComponent<Image>().sprite.textureRect.size;
			}
		}

		public void SetIconPosOffset(float x, float y)
		{
			_icon.transform.localPosition += new Vector3(x, y, 0f);
		}

		public void SetText(string text, Action clickCallback, bool isShow = true)
		{
			_icon.gameObject.SetActive(false);
			_messageText.gameObject.SetActive(true);

			_messageText.Text = text;
			_rectTf.sizeDelta = new Vector2(_messageText.TextUi.preferredWidth + 40f
				, _messageText.TextUi.preferredHeight + 30f);

			_onClickCallback = clickCallback;
			if (isShow)
			{
				Show();
			}
		}

		public void Show(float duration = 0.5f)
		{
			transform.DOKill();
			transform.DOScaleY(1f, duration).SetEase(Ease.OutBounce);

			// The integer Range(1, 3) yields 1 or 2.
			G.SoundManager.PlaySfx(string.Format("Sound/Sfx/BalloonPop{0}", UnityEngine.Random.Range(1, 3)));
		}

		public void Hide(float duration = 0.2f)
		{
			transform.DOKill();
			// Only shrinks; the object stays active.
			transform.DOScaleY(0f, duration);
		}
	}
}
