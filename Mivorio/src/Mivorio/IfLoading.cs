/*
 * A loading screen with a spine animation, a random tip and a colored curtain, which fades between
 * the scene and itself and controls the loading music. Setup must run before Fadein or Fadeout,
 * because it creates the animation, stores the music path and sets the starting colors. Fadeout
 * brings up the background, shows the content and starts the music. Fadein covers the content,
 * hides it, fades the background away and stops the music.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfLoading : MonoBehaviour
    {
        Image _backgroundImage;
        Transform _content;
        GameObject _tipGo;
        TextLocalizer _tipText;
        Image _curtainImage;
        Color _fadeColor = Color.black;
        string _bgmPath;

        void Awake() {
            _backgroundImage = gameObject.GetComponent<Image>();
            _content = transform.Find("Content");
            _tipGo = transform.Find("Tip").gameObject;
            _tipText = _tipGo.transform.Find("TipText").GetComponent<TextLocalizer>();
            _curtainImage = transform.Find("Curtain").GetComponent<Image>();
        }

        void Start() {
            // Random.Range with ints excludes its upper bound, so the key runs from Tip01 to
            // Tip10, for example Tip07.
            _tipText.Text = $"#sb(Tip{UnityEngine.Random.Range(1, 11):D2})";
        }

        public void Setup(string spinePath, string bgmPath, Color? fadeColor = null) {
            G.ResourceManager.Instantiate(spinePath, _content);

            _bgmPath = bgmPath;

            // With no color given, the fade color stays black.
            if (fadeColor != null)
                _fadeColor = fadeColor.Value;

            // The curtain takes the full color, and the background takes the same color with alpha
            // 0; for the default, that is (0,0,0,1) for the curtain and (0,0,0,0) for the
            // background, and the stored color keeps alpha 0 afterward.
            _curtainImage.color = _fadeColor;
            _fadeColor.a = 0;
            _backgroundImage.color = _fadeColor;
        }

        /// <summary>
        /// For a duration of 2, the curtain fades in over 0.5 s. Then the content, tip and curtain
        /// are hidden, the music starts a 1 s fade to silence, and the background fades out over
        /// 1.5 s. The music is stopped at the end.
        /// </summary>
        public IEnumerator Fadein(float duration) {
            yield return DOTween.Sequence().Append(_curtainImage.DOFade(1, duration * 0.25f).SetEase(Ease.Linear))
                .AppendCallback(() => {
                    _content.gameObject.SetActive(false);
                    _tipGo.gameObject.SetActive(false);
                    _curtainImage.gameObject.SetActive(false);
                    G.SoundManager.SetVolume(_bgmPath, 0, duration * 0.5f);
                })
                .Append(_backgroundImage.DOFade(0, duration * 0.75f).SetEase(Ease.Linear))
                .OnComplete(() => {
                    G.SoundManager.Stop(_bgmPath);
                }).WaitForCompletion();
        }

        /// <summary>
        /// For a duration of 2, the background fades in over 1.5 s. Then the content, tip and
        /// curtain are shown, and the curtain fades out over 0.5 s. The music starts only after the
        /// whole sequence ends.
        /// </summary>
        public IEnumerator Fadeout(float duration) {
            yield return DOTween.Sequence().Append(_backgroundImage.DOFade(1, duration * 0.75f).SetEase(Ease.Linear))
                .AppendCallback(() => {
                    _content.gameObject.SetActive(true);
                    _tipGo.gameObject.SetActive(true);
                    _curtainImage.gameObject.SetActive(true);
                })
                .Append(_curtainImage.DOFade(0, duration * 0.25f).SetEase(Ease.Linear))
                .OnComplete(() => {
                    G.SoundManager.PlayBgm(_bgmPath, true);
                    // Setting the volume to 0 right after play makes the following one-second ramp
                    // to full volume start from silence.
                    G.SoundManager.SetVolume(_bgmPath, 0, 0);
                    G.SoundManager.SetVolume(_bgmPath, 1, 1f);
                }).WaitForCompletion();
        }
    }
}
