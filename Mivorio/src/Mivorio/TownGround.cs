/*
 * Builds the town ground from its data row: it lays out one sprite per ground image and tilts and
 * stretches the whole ground according to BaseLineRatio. It then creates decorative static objects
 * from the map's object waypoints. Awake caches the "Ground" root and its "Ground_1" template,
 * which Setup reuses for the first image and clones for the rest. The static objects are kept in a
 * list so SetVisibleRenderObject can toggle them together with the ground root.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace Mivorio
{
	public class TownGround : TownObject
	{
		Transform _groundRoot;
		Transform _ground;
		List<GameObject> _staticObjectList = new List<GameObject>();

		protected override void Awake()
		{
			base.Awake();
			// Assumes the prefab has a "Ground" child containing "Ground_1"; Setup and
			// SetVisibleRenderObject both rely on these cached transforms.
			_groundRoot = transform.Find("Ground");
			_ground = _groundRoot.Find("Ground_1");
		}

		/// <summary>
		/// Kills pending tweens on this transform, which includes the delayed animation sequences
		/// Setup targets at it.
		/// </summary>
		void OnDestroy()
		{
			if (DOTween.IsTweening(transform))
				transform.DOKill();
		}

		public override void Setup()
		{
			base.Setup();

			var data = Domain.TownGroundData.Table.TryGet(DataId);
			MapData = GameDataExtension.GenerateMapData(data);

			float imageHeight = 0;
			List<GameObject> groundObjectList = new List<GameObject>();
			// The first image reuses the template object; image i (i ≥ 1) clones it and is named
			// Ground_{i+1}, so three images give Ground_1, Ground_2 and Ground_3.
			for(var i = 0; i < MapData.Ground.ImagePaths.Count; i++)
			{
				var imageResPath = StringHelper.ConvertAssetPathToResourcePath(MapData.Ground.ImagePaths[i]);

				GameObject groundObject = null;
				if (i == 0)
				{
					groundObject = _ground.gameObject;
				}
				else
				{
					groundObject = G.ResourceManager.Instantiate(_ground.gameObject, _groundRoot);
					groundObject.name = string.Format("Ground_{0}", i + 1);
				}

				var spriteRenderer = groundObject.GetComponent<SpriteRenderer>();
				spriteRenderer.sprite = G.ResourceManager.Load<Sprite>(imageResPath);
				spriteRenderer.sortingLayerName = SortingLayerName.Ground;

				// Only the first non-zero sprite height is kept; all ground images are treated as
				// that height.
				if (imageHeight == 0)
					imageHeight = spriteRenderer.sprite.textureRect.height;

				groundObjectList.Add(groundObject);
			}
			MapDataHelper.AdjustGroundPosition(MapData.Ground.Type, groundObjectList);

			// With imageHeight 100 and BaseLineRatio 1: baseHeight 100, zHeight ≈ 141.4, wHeight ≈
			// 1.414, cos ≈ 0.707, angle 45, so the ground is tilted 45° about X and stretched
			// 1.414 in Y. With ratio 0, angle is 90, so there is no tilt and no stretch.
			var baseHeight = imageHeight * data.BaseLineRatio;
			var zHeight = Mathf.Sqrt(Mathf.Pow(imageHeight, 2) + Mathf.Pow(baseHeight, 2));
			var wHeight = zHeight / imageHeight;
			var cosValue = baseHeight / zHeight;
			var angle = Mathf.Acos(cosValue) * 180 / Mathf.PI;
			transform.localRotation = Quaternion.AngleAxis(90 - angle, Vector3.right);
			transform.localScale = new Vector3(1, wHeight, 1);

			foreach (var wayPoint in MapData.Object.WayPoints)
			{
				// Only Object waypoints of the Static object type produce ground decorations;
				// other waypoints are skipped here.
				if (wayPoint.Type != Domain.WayPointType.Object)
					continue;

				if(wayPoint.Object.Type == Domain.WayPointObjectType.Static)
				{
					GameObject staticObjGo = new GameObject("StaticObject", typeof(SpriteRenderer));
					staticObjGo.transform.SetParent(transform, false);
					staticObjGo.transform.localPosition = wayPoint.Position;
					// Zero rotate or scale vectors mean the waypoint does not set them, so the
					// defaults are kept.
					if(wayPoint.Rotate != Vector3.zero)
						staticObjGo.transform.localRotation = Quaternion.Euler(wayPoint.Rotate);
					
					if (wayPoint.Scale != Vector3.zero)
						staticObjGo.transform.localScale = wayPoint.Scale;

					var spriteRenderer = staticObjGo.GetComponent<SpriteRenderer>();
					if (!string.IsNullOrEmpty(wayPoint.Object.StaticSortingLayerName))
						spriteRenderer.sortingLayerName = wayPoint.Object.StaticSortingLayerName;
					if(!string.IsNullOrEmpty(wayPoint.Object.StaticSpritePath))
					{
						var imageResPath = StringHelper.ConvertAssetPathToResourcePath(wayPoint.Object.StaticSpritePath);
						spriteRenderer.sprite = G.ResourceManager.Load<Sprite>(imageResPath);
					}

					// Animated objects get a wrapper at the waypoint position, and the sprite
					// object is moved under it at local zero. The sprite is set to
					// ColorEx.ClearWhite, and after a random delay of 0–2 s the clip is added and
					// played by name, so the animations do not start in step.
					if(!string.IsNullOrEmpty(wayPoint.Object.StaticAnimationPath))
					{
						GameObject moveRootGo = new GameObject("StaticObject");
						moveRootGo.transform.SetParent(transform, false);
						moveRootGo.transform.localPosition = staticObjGo.transform.localPosition;

						staticObjGo.transform.SetParent(moveRootGo.transform);
						staticObjGo.transform.localPosition = Vector3.zero;

						spriteRenderer.color = ColorEx.ClearWhite;
						DOTween.Sequence().SetTarget(transform)
							.AppendInterval(UnityEngine.Random.Range(0f, 2f))
							.AppendCallback(() =>
							{
								var resPath = StringHelper.ConvertAssetPathToResourcePath(wayPoint.Object.StaticAnimationPath);
								var animation = staticObjGo.AddComponent<Animation>();
								animation.clip = G.ResourceManager.Load<AnimationClip>(resPath);
								animation.AddClip(animation.clip, animation.clip.name);
								animation.Play(animation.clip.name);
							});
					}

					if(!string.IsNullOrEmpty(wayPoint.Object.StaticPrefabPath))
					{
						var resPath = StringHelper.ConvertAssetPathToResourcePath(wayPoint.Object.StaticPrefabPath);
						var go = G.ResourceManager.Instantiate(resPath, staticObjGo.transform);

						if (wayPoint.Object.UnitDirection != Direction.T.None)
						{
							CbUnit unit = null;
							// The unit component is chosen by substring in the resource path,
							// checked in the order Animal, People, Vehicle. A path that matches
							// none of them gets no unit, so its direction is not applied.
							if (resPath.IndexOf("Animal") >= 0)
							{
								unit = go.AddComponent<TownAnimal>();
							}
							else if (resPath.IndexOf("People") >= 0)
							{
								unit = go.AddComponent<TownPeople>();
							}
							else if (resPath.IndexOf("Vehicle") >= 0)
							{
								unit = go.AddComponent<TownVehicle>();
							}

							if (unit != null)
							{
								unit.Dir = wayPoint.Object.UnitDirection;
								unit.AdjustPivot();
							}
						}
					}

					// The list holds the sprite object, not the animation wrapper, so
					// SetVisibleRenderObject toggles the inner object and leaves the wrapper
					// active.
					_staticObjectList.Add(staticObjGo);
				}
			}
		}

		public void SetVisibleRenderObject(bool isVisible)
		{
			_groundRoot.gameObject.SetActive(isVisible);

			foreach (var staticGo in _staticObjectList)
				staticGo.SetActive(isVisible);
		}
	}
}
