/*
 * Pops a short floating message with an optional icon, which rises, then collapses, and then
 * returns to the object pool. Show fills in the icon, text and effect colors and can lift the
 * start position. It then starts a DOTween sequence whose completion despawns the object through
 * Pooled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfRollUpMessage : MonoBehaviour
    {
        // Variables

        private RectTransform _rectRt;

        private Image _icon;
        private TextLocalizer _messageText;
        private Shadow _messageShadow;
        private Outline _messageOutline;

        // Unity methods

        /// <summary>
        /// Unity calls 'Awake' method automatically.
        /// </summary>
        private void Awake()
        {
            _rectRt = GetComponent<RectTransform>();
            _icon = transform.Find("Icon").GetComponent<Image>(); 
            _messageText = transform.Find("Text").GetComponent<TextLocalizer>();
            _messageShadow = _messageText.gameObject.GetComponent<Shadow>();
            _messageOutline = _messageText.gameObject.GetComponent<Outline>();
        }

        public void Show(string iconPath, string text, Color fontColor, Color? shadowColor = null, Color? outlineColor = null, float heightOffset = 0.0f)
        {
            // With no icon path the icon object is deactivated. An icon path turns it back on
            // for later uses of this object.
            if (!string.IsNullOrEmpty(iconPath))
            {
                _icon.sprite = G.ResourceManager.Load<Sprite>(iconPath);
                _icon.gameObject.SetActive(true);
            }
            else
            {
                _icon.gameObject.SetActive(false);
            }

            _messageText.Text = text;
            _messageText.TextUi.color = fontColor;

            // A missing color disables the Shadow component; a given color only sets its
            // effectColor. The outline below follows the same rule.
            if (shadowColor.HasValue)
            {
                _messageShadow.effectColor = shadowColor.Value;
            }
            else
            {
                _messageShadow.enabled = false;
            }

            if (outlineColor.HasValue)
            {
                _messageOutline.effectColor = outlineColor.Value;
            }
            else
            {
                _messageOutline.enabled = false;
            }

            // position offset
            if (heightOffset > 0.0f)
            {
                // Only a positive offset moves the message, adding to its current anchored y: a y
                // of 100 with an offset of 30 starts at 130.
                _rectRt.anchoredPosition = new Vector2(_rectRt.anchoredPosition.x, _rectRt.anchoredPosition.y + heightOffset);
            }

            // The sequence targets the RectTransform so DOTween can find it by that target. It
            // moves up 50 units over 1 second at a linear pace, squashes the height to zero over
            // 0.7 seconds, 1.7 seconds in all, and then despawns.
            DOTween.Sequence().SetTarget(_rectRt)
                            .Append(_rectRt.DOLocalMoveY(50.0f, 1.0f).SetRelative().SetEase(Ease.Linear))
                            .Append(_rectRt.DOScaleY(0.0f, 0.7f))
                            .OnComplete(() =>
                            {
                               Pooled.Despawn(this.gameObject); 
                            });
        }
    }
}
