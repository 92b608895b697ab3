/*
 * Plays the opening story as eight steps and then loads "GameScene". Start walks two parallel
 * lists by index. For each step it applies that step's sound changes, spawns the cut-scene prefab
 * when its path is not empty, lifts a black curtain, types the translated subtitle, waits for a
 * tap and fades back to black. OnButtonClick shares two things with that loop: the tweens targeted
 * at transform, which it kills to finish the typing at once, and _isNextTap, which it sets to
 * advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mivorio
{
public class IfIntroduction : MonoBehaviour
{
	private Transform _spineRoot;
	private RectTransform _subtitleRt;
	private Text _subtitleText;
	private Button _button;
	private Image _curtain;
	private bool _isNextTap;

	/// <summary>
	/// An empty path marks a text-only step. The list must stay the same length as
	/// _soundActionList, since both are read with the same index.
	/// </summary>
	private List<string> _spineCutScenePathList = new List<string>
	{
		string.Empty,
		"Prefab/Introduction/CutScene01",
		"Prefab/Introduction/CutScene02",
		string.Empty,
		"Prefab/Introduction/CutScene03",
		string.Empty,
		"Prefab/Introduction/CutScene04",
		string.Empty
	};

	private List<List<SoundData>> _soundActionList = new List<List<SoundData>>
	{
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/OceanThunderstorm", Action = SoundAction.Play, IsLoop = true }
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/BoatHorn", Action = SoundAction.Play },
			new SoundData { Path = "Sound/Introduction/RainThunder", Action = SoundAction.Play, IsLoop = true }
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/WreckHit", Action = SoundAction.Play }
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/WaterExplosion", Action = SoundAction.Play },
			new SoundData { Path = "Sound/Introduction/RainThunder", Action = SoundAction.Stop, IsLoop = true }
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/Beach", Action = SoundAction.Play, IsLoop = true },
			new SoundData { Path = "Sound/Introduction/OceanThunderstorm", Action = SoundAction.Stop, IsLoop = true }
		},
		new List<SoundData>
		{
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/FootStepsWater", Action = SoundAction.Play }
		},
		new List<SoundData>
		{
			new SoundData { Path = "Sound/Introduction/HarpFairy", Action = SoundAction.Play },
		},
	};

	private void Awake()
	{
		_spineRoot = transform.Find("Spine");
		_subtitleRt = transform.Find("Subtitle").GetComponent<RectTransform>();
		_subtitleText = _subtitleRt.Find("Text").GetComponent<Text>();
		_button = transform.Find("Button").GetComponent<Button>();
		_button.onClick.AddListener(OnButtonClick);
		_curtain = transform.Find("Curtain").GetComponent<Image>();
	}

	private IEnumerator Start()
	{
		float subtitleOriginPosY = _subtitleRt.anchoredPosition.y;
		_subtitleText.text = string.Empty;
		_curtain.color = Color.black;

		GameObject cutSceneGo = null;
		for (int i = 0; i < _spineCutScenePathList.Count; i++)
		{
			// One frame passes before each step, so a cut scene destroyed at the end of the last
			// step is gone, and Unity's null comparison below treats it as absent on a text-only
			// step.
			yield return null;

			List<SoundData> sounds = _soundActionList[i];
			if (sounds.Count > 0)
			{
				foreach (SoundData soundData in sounds)
				{
					if (soundData.Action == SoundAction.Play)
					{
						G.SoundManager.Play(soundData.Path, soundData.IsLoop);
						// A looping sound starts silent and is raised to full volume, which fades
						// it in.
						if (soundData.IsLoop)
						{
							G.SoundManager.SetVolume(soundData.Path, 0f, 0f);
							G.SoundManager.SetVolume(soundData.Path, 1f, 1f);
						}
					}
					else
					{
						if (soundData.IsLoop)
						{
							// A looping sound is brought to zero volume first and is only stopped
							// in the callback. One-shot sounds stop at once.
							G.SoundManager.SetVolume(soundData.Path, 0f, 1f, () =>
							{
								G.SoundManager.Stop(soundData.Path);
							});
						}
						else
						{
							G.SoundManager.Stop(soundData.Path);
						}
					}
				}
			}

			string spinePath = _spineCutScenePathList[i];
			if (!string.IsNullOrEmpty(spinePath))
			{
				cutSceneGo = G.ResourceManager.Instantiate(spinePath, _spineRoot);
			}
			
			bool isShowCutScene = cutSceneGo != null;
			if (isShowCutScene)
			{
				yield return _curtain.DOFade(0, 1).WaitForCompletion();
			}
			else
			{
				// A text-only step drops the curtain at once, waits one second and moves the
				// subtitle to y 0 instead of its authored height.
				_curtain.color = Color.clear;
				yield return new  WaitForSeconds(1);
			}

			_subtitleRt.anchoredPosition = new Vector2(_subtitleRt.anchoredPosition.x, isShowCutScene ? subtitleOriginPosY : 0);
			// Keys count from one with two digits: i = 0 gives "#sb(Introduction01)". Typing runs
			// at ten characters a second, so a 45-character line takes 4.5 seconds.
			string subtitle = Domain.StringBagHelper.Translate(string.Format("#sb(Introduction{0:D2})", i + 1));
			_subtitleText.DOText(subtitle, subtitle.Length / 10f).SetEase(Ease.Linear).
				SetTarget(transform).OnKill(() => { _subtitleText.text = subtitle; });
			yield return new WaitWhile(() =>
			{
				return DOTween.IsTweening(transform);
			});

			// Cleared just before the wait, so a tap made during the fades does not skip this
			// pause.
			_isNextTap = false;
			yield return new WaitUntil(() => _isNextTap);

			yield return _curtain.DOFade(1, 1).WaitForCompletion();

			if (isShowCutScene)
			{
				Destroy(cutSceneGo);
			}
			_subtitleText.text = string.Empty;
		}
		
		G.SoundManager.StopAll();
		SceneManager.LoadScene("GameScene");
	}

	private void OnButtonClick()
	{
		// A tap during typing kills the tween, and its OnKill handler shows the whole line. Only a
		// tap after the typing ends advances the step. Curtain fades target _curtain, not
		// transform, so this never cuts them short.
		if (DOTween.IsTweening(transform))
		{
			transform.DOKill();
		}
		else
		{
			_isNextTap = true;
		}
	}
	
	private enum SoundAction
	{
		Play = 0,
		Stop = 1
	}

	private class SoundData
	{
		public string Path { get; set; }
		public SoundAction Action { get; set; }
		public bool IsLoop { get; set; }
	}
}
}
