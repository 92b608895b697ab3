/*
 * Draws finger trails and tap effects from touch input each frame, but only past chapter 0, with
 * no modal open and the UI mode Default or Estate. During carnival play, each newly begun touch up
 * to the allowed count raises the tapping count and plays a tap effect and sound. Otherwise, at
 * zoom scale 1, a trail object per touch index follows moving fingers, and trail colours are
 * reassigned whenever the number of touches changes. Trail objects are created on demand and kept
 * in two parallel lists indexed by touch index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
	public class TouchController : MonoBehaviour
	{
		public GameObject TouchObjectPrefab;

		CameraController _cameraController;
		/// <summary>
		/// Index i of _tfList and _trList belongs to the same object, which serves touch index i.
		/// </summary>
		List<Transform> _tfList = new List<Transform>();
		List<TrailRenderer> _trList = new List<TrailRenderer>();
		/// <summary>
		/// Touch count at the last colour update, so colours change only when the count differs.
		/// </summary>
		int _oldTouchCount = 0;
		const float _trailTime = 0.5f;

		void Start()
		{
			_cameraController = Camera.main.GetComponent<CameraController>();
			// One object exists from the start, so _trList[0] is present for the single-touch
			// white colour.
			CreateTouchObject(1);
		}

		void Update()
		{
			if (G.UserContext.User.Chapter == 0)
				return;

			if (G.UiManager.GetModalCount() > 0)
				return;

			if (G.MainContext.GameUIMode != Domain.GameUIMode.Default && G.MainContext.GameUIMode != Domain.GameUIMode.Estate)
				return;

			if (G.MainContext.IsCarnivalPlay)
			{
				if (Input.touchCount > 0)
				{
					// Fingers beyond the carnival limit are ignored; e.g. 4 touches with a limit
					// of 2 checks only touches 0 and 1.
					int allowableTouchCount = Mathf.Min(Input.touchCount, G.MainContext.Carnival.Data.AllowableTouchCount);
					for (int i = 0; i < allowableTouchCount; ++i)
					{
						Touch touch = Input.GetTouch(i);
						if (touch.phase == TouchPhase.Began)
						{
							G.MainContext.Carnival.TappingCount++;
							PlayTapFx(touch.position);
						}
					}
				}
			}
			else if (_cameraController.ZoomScale == 1.0f)
			{
				if (Input.touchCount > 0)
				{
					// Grows the lists so every touch index has an object; e.g. 3 touches with 1
					// object creates 2 more. The lists only grow here.
					if (_tfList.Count < Input.touchCount)
						CreateTouchObject(Input.touchCount - _tfList.Count);

					for (int i = 0; i < Input.touchCount; ++i)
					{
						Touch touch = Input.GetTouch(i);
						if (touch.phase == TouchPhase.Moved)
						{
							Vector3 w = Camera.main.ScreenToWorldPoint(touch.position);
							_tfList[i].position = new Vector3(w.x, w.y, w.z / 2f);
							// A 0.5 s trail while moving; setting 0 on Ended makes the trail
							// disappear at once.
							_trList[i].time = _trailTime;
						}
						else if (touch.phase == TouchPhase.Ended)
						{
							_trList[i].time = 0;
						}
					}

					// 트레일 색상 변경
					if (_oldTouchCount != Input.touchCount)
					{
						if (Input.touchCount >= 2)
						{
							// Trails past index 4 keep their previous colour, since the switch
							// covers indexes 0 to 4 only.
							for (int i = 0; i < _trList.Count; ++i)
							{
								TrailRenderer tr = _trList[i];
								switch (i)
								{
								case 0: tr.startColor = Color.red; break;
								case 1: tr.startColor = new Color(1f, 0.5f, 0f, 1f); break; // orange
								case 2: tr.startColor = Color.yellow; break;
								case 3: tr.startColor = Color.green; break;
								case 4: tr.startColor = Color.blue; break;
								}
							}
						}
						else
						{
							// With one touch only the first trail turns white; the others keep
							// their last colour.
							_trList[0].startColor = Color.white;
						}

						_oldTouchCount = Input.touchCount;
					}
				}
			}
		}

		void CreateTouchObject(int count)
		{
			for (int i = 0; i < count; ++i)
			{
				GameObject obj = G.ResourceManager.Instantiate(TouchObjectPrefab, transform);
				// New objects are parked at Vector3.down scaled by the screen height until a Moved
				// touch positions them.
				obj.transform.position = Vector3.down * Screen.height;
				TrailRenderer tr = obj.GetComponentInChildren<TrailRenderer>();
				tr.sortingLayerName = SortingLayerName.HighObjectFX;
				_tfList.Add(obj.transform);
				_trList.Add(tr);
			}
		}

		void PlayTapFx(Vector3 pos)
		{
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(pos);
			Pooled.SpawnFx("TapFx", transform).position = worldPos;
			IfAsset.PlayGoldFx(worldPos, 1.0f);
			// Integer Random.Range excludes the upper bound, so one of Pong1 to Pong5 is played.
			G.SoundManager.PlaySfx($"Sound/Sfx/Pong{Random.Range(1, 6)}");
		}
	}
}
