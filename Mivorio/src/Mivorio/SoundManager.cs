using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Mivorio
{
	/// <summary>
	/// Plays sounds by resource path, one AudioSource per path, on the BaseSystem object so they
	/// go on across scene loads. Stop, Pause, SetVolume and IsPlaying address a sound by the path
	/// it was played with.
	/// </summary>
	public class SoundManager : MonoBehaviour
	{
		public enum SoundType
		{
			Sfx,
			Bgm,
		}

		private class Sound
		{
			public SoundType Type;
			public AudioSource Source;
			public bool IsPaused;
		}

		private Dictionary<string, Sound> _sounds = new Dictionary<string, Sound>();
		private bool _isBgmSoundDisabled;
		private bool _isSfxSoundDisabled;

		/// <summary>
		/// Turning it on stops the BGM that plays; turning it off starts none.
		/// </summary>
		public bool IsBgmSoundDisabled
		{
			get { return _isBgmSoundDisabled; }
			set
			{
				_isBgmSoundDisabled = value;
				if (value)
				{
					StopAll(SoundType.Bgm);
				}
			}
		}

		public bool IsSfxSoundDisabled
		{
			get { return _isSfxSoundDisabled; }
			set
			{
				_isSfxSoundDisabled = value;
				if (value)
				{
					StopAll(SoundType.Sfx);
				}
			}
		}

		public void PlaySfx(string path)
		{
			Play(path, false, SoundType.Sfx);
		}

		public void PlayBgm(string path, bool loop = true)
		{
			Play(path, loop, SoundType.Bgm);
		}

		/// <summary>
		/// Nothing plays while the sound's type is disabled. The volume is left as the last
		/// SetVolume put it (1 for a new sound).
		/// </summary>
		public void Play(string path, bool loop, SoundType type = SoundType.Sfx)
		{
			if (type == SoundType.Bgm ? _isBgmSoundDisabled : _isSfxSoundDisabled)
			{
				return;
			}

			Sound sound;
			if (_sounds.TryGetValue(path, out sound) == false)
			{
				sound = new Sound { Source = gameObject.AddComponent<AudioSource>() };
				sound.Source.clip = G.ResourceManager.Load<AudioClip>(path);
				_sounds.Add(path, sound);
			}
			sound.Type = type;
			sound.IsPaused = false;
			sound.Source.loop = loop;
			sound.Source.Play();
		}

		public void Stop(string path)
		{
			Sound sound;
			if (_sounds.TryGetValue(path, out sound))
			{
				sound.IsPaused = false;
				sound.Source.Stop();
			}
		}

		public void StopAll()
		{
			foreach (var path in _sounds.Keys.ToList())
			{
				Stop(path);
			}
		}

		private void StopAll(SoundType type)
		{
			foreach (var pair in _sounds.Where(p => p.Value.Type == type).ToList())
			{
				Stop(pair.Key);
			}
		}

		/// <summary>
		/// Only a playing sound is paused, and UnPause resumes only a paused one.
		/// </summary>
		public void Pause(string path)
		{
			Sound sound;
			if (_sounds.TryGetValue(path, out sound) && sound.Source.isPlaying)
			{
				sound.Source.Stop();
				sound.IsPaused = true;
			}
		}

		public void UnPause(string path)
		{
			Sound sound;
			if (_sounds.TryGetValue(path, out sound) && sound.IsPaused)
			{
				sound.IsPaused = false;
				sound.Source.Play();
			}
		}

		public bool IsPlaying(string path)
		{
			Sound sound;
			return _sounds.TryGetValue(path, out sound) && sound.Source.isPlaying;
		}

		/// <summary>
		/// Fades to volume over duration seconds (at once for 0), replacing a fade still running
		/// on the same sound, and then calls onComplete. A sound type's name ("Bgm") addresses
		/// every sound of that type. With no sound to change, onComplete is called at once.
		/// </summary>
		public void SetVolume(string path, float volume, float duration = 0, Action onComplete = null)
		{
			SoundType type;
			bool isTypeName = Enum.TryParse(path, out type);
			var sources = _sounds.Where(p => isTypeName ? p.Value.Type == type : p.Key == path).Select(p => p.Value.Source).ToList();

			Tweener fade = null;
			foreach (var source in sources)
			{
				source.DOKill();
				if (duration > 0)
				{
					fade = DOTween.To(() => source.volume, v => source.volume = v, volume, duration).SetTarget(source);
				}
				else
				{
					source.volume = volume;
				}
			}

			if (onComplete == null)
			{
				return;
			}
			if (fade != null)
			{
				fade.OnComplete(() => onComplete());
			}
			else
			{
				onComplete();
			}
		}
	}
}
