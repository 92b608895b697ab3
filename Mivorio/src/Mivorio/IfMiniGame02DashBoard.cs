using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// The HUD of the block mini game ("DashBoard" under the HUD root) with the curtain the scene
    /// fades in and out behind.
    /// </summary>
    public class IfMiniGame02DashBoard : MonoBehaviour
    {
        private Image _curtainImage;

        void Awake()
        {
            _curtainImage = transform.Find("Curtain").GetComponent<Image>();
        }

        /// <summary>
        /// The black curtain clears over duration, then gets out of the way.
        /// </summary>
        public IEnumerator Fadein(float duration)
        {
            _curtainImage.gameObject.SetActive(true);
            _curtainImage.color = Color.black;
            yield return _curtainImage.DOFade(0f, duration).WaitForCompletion();
            _curtainImage.gameObject.SetActive(false);
        }

        /// <summary>
        /// The curtain darkens to black over duration.
        /// </summary>
        public IEnumerator Fadeout(float duration)
        {
            _curtainImage.gameObject.SetActive(true);
            _curtainImage.color = Color.clear;
            yield return _curtainImage.DOFade(1f, duration).WaitForCompletion();
        }
    }
}
