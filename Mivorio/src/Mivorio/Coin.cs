/*
 * Animates a collected coin. Play records the path, timing and random spin, and then each frame
 * Update advances the elapsed time, picks a sprite frame for the current spin angle and sets the
 * position. Play must run before the first Update, because DoRotate loads the sprite frames from
 * _spritePath the first time it runs.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace Mivorio
{
    
    public class Coin : MonoBehaviour
    {
        private Sprite[] _sprites;
        
        private SpriteRenderer _spriteRenderer;
        
        private Type _coinType;
        
        private string _spritePath;
        
        private float _totalDuration;
        
        private float _popDuration;
        
        private float _elapsedTime;
        
        private float _initialAngle;
        
        private float _goalAngle;
        
        private Vector3 _popVelocity;
        
        private Vector3 _endPos;
        
        private Vector3 _startPos;
        
        public enum Type
        {
            BlackHole,
            /// <summary>
            /// VisualGravity has the same value as BlackHole, so it takes the pop-then-fall path.
            /// </summary>
            VisualGravity = BlackHole,
            ZeroGravity
        }
        
        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        private void Update()
        {
            _elapsedTime += Time.deltaTime;
            DoRotate();
            DoMove();
        }
        
        private void DoRotate()
        {
            if (_sprites == null) 
            {
                _sprites = Resources.LoadAll<Sprite>(_spritePath);
            }
            // The spin ends at 90% of the duration and holds its last frame afterwards.
            float t = _totalDuration * .9f;
            float ratio = Mathf.Clamp01(_elapsedTime / t);
            ratio = EaseManager.Evaluate(Ease.OutQuad, null, ratio, 1f, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
            float angle = Mathf.Repeat(Mathf.Lerp(_initialAngle, _goalAngle, ratio), 360);
            // The frames cover one full turn, so the modulo folds a value that rounds up to the
            // count back to zero; with 12 frames, 355 degrees rounds to 12 and shows frame 0.
            int spriteIndex = Mathf.RoundToInt(angle * _sprites.Length / 360f) % _sprites.Length;
            _spriteRenderer.sprite = _sprites[spriteIndex];
        }

        private void DoMove()
        {
            if (_coinType == Type.BlackHole) 
            {
                if (_elapsedTime < _popDuration)
                {
                    float ratio = _elapsedTime / _popDuration;
                    // The velocity slows linearly to zero, and at ratio 1 this gives start plus
                    // velocity times pop time times 0.5, which is peakPos, so the fall starts
                    // without a jump.
                    transform.position = _startPos + _popVelocity * _popDuration * ratio * (1f - 0.5f * ratio);
                }
                else
                {
                    float ratio = Mathf.Clamp01((_elapsedTime - _popDuration) / (_totalDuration - _popDuration));
                    ratio = EaseManager.Evaluate(Ease.InCubic, null, ratio, 1f, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
                    Vector3 peakPos = _startPos + _popVelocity * _popDuration * .5f;
                    transform.position = Vector3.Lerp(peakPos, _endPos, ratio);
                }
            }
            else 
            {
                // ZeroGravity flies straight to the end, fast at first and easing out.
                float ratio = Mathf.Clamp01(_elapsedTime / _totalDuration);
                ratio = EaseManager.Evaluate(Ease.OutCubic, null, ratio, 1f, DOTween.defaultEaseOvershootOrAmplitude, DOTween.defaultEasePeriod);
                transform.position = Vector3.Lerp(_startPos, _endPos, ratio);
            }
        }
        
        public void Play(Type coinType, string spritePath, Vector3 startPos, Vector3 endPos, float duration)
        {
            _coinType = coinType;
            _spritePath = spritePath;
            _startPos = startPos;
            _endPos = endPos;
            _totalDuration = duration;
            transform.position = startPos;
            _elapsedTime = 0f;
            _initialAngle = Random.Range(-180f, 180f);
            // Random.Range with ints excludes the maximum, so this picks 0 or 1, giving two full
            // turns either way.
            _goalAngle = 360f * (Random.Range(0, 2) == 0 ? 2 : -2);
            // Resets the alpha, since ZeroGravity coins fade out.
            _spriteRenderer.color = Color.white;
            if (_coinType == Type.BlackHole)
            {
                // The pop goes upward with a random sideways drift.
                _popVelocity = new Vector3(Random.Range(-200f, 200f), Random.Range(400f, 500f), 0);
                _popDuration = duration * Random.Range(.3f, .4f);
            }
            else
            {
                float fadeDelay = duration * .5f;
                // The fade starts halfway through and reaches zero exactly at the end.
                _spriteRenderer.DOFade(0, duration - fadeDelay).SetDelay(fadeDelay);
            }
        }
        
    }
}
