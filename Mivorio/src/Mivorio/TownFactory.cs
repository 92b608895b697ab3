/*
 * Builds every town scene object from a prefab and configures it for either the playable town or a
 * viewer. Each method instantiates through G.ResourceManager, adds the matching component (a
 * ForViewer variant in the viewer methods), and copies ids and references onto it. Setup runs only
 * when isSetup is true. Otherwise the caller gets a configured but unset-up component and must
 * call Setup itself once any extra fields are in place. Fields are always assigned before Setup,
 * so Setup can read them.
 */
using UnityEngine;

namespace Mivorio
{
	public class TownFactory
	{
		/// <summary>
		/// Loads the ground prefab, attaches TownGround and gives it the ground data id from
		/// townData. Setup later uses that id to look up the ground table row and build MapData.
		/// </summary>
		public static GameObject CreateGround(Transform parent, Domain.TownData townData, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate("Prefab/Game/TownGround", parent);
			var component = go.AddComponent<TownGround>();
			component.DataId = townData.GroundDataId;
			if (isSetup)
				component.Setup();
			return go;
		}

		/// <summary>
		/// Delegates to CreateGround, so the viewer gets the same TownGround component as the
		/// playable town.
		/// </summary>
		public static GameObject CreateGroundForViewer(Transform parent, Domain.TownData townData, bool isSetup = true)
		{
			return CreateGround(parent, townData, true);
		}

		/// <summary>
		/// pos is nullable and passed straight to Instantiate with worldPositionStays, so placement
		/// depends on how ResourceManager treats a missing position. EntrancePathKey is set only
		/// here; the viewer variant has no entrance path.
		/// </summary>
		public static GameObject CreateSite(Transform parent, bool worldPositionStays, Vector3? pos, int townSiteDataId, int siteIndex, int entrancePathKey, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate("Prefab/Game/TownSite", parent, worldPositionStays, pos);
			var component = go.AddComponent<TownSite>();
			component.DataId = townSiteDataId;
			component.SiteIndex = siteIndex;
			component.EntrancePathKey = entrancePathKey;
			if (isSetup)
				component.Setup();
			return go;
		}

		/// <summary>
		/// Same prefab as CreateSite, but it attaches TownSiteForViewer and sets only the data id
		/// and site index.
		/// </summary>
		public static GameObject CreateSiteForViewer(Transform parent, bool worldPositionStays, Vector3? pos, int townSiteDataId, int siteIndex, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate("Prefab/Game/TownSite", parent, worldPositionStays, pos);
			var component = go.AddComponent<TownSiteForViewer>();
			component.DataId = townSiteDataId;
			component.SiteIndex = siteIndex;
			if (isSetup)
				component.Setup();
			return go;
		}

		/// <summary>
		/// The building receives its owning TownSite, the sign board icon object and the UI canvas.
		/// It also receives the current global G.IsShowInformation flag, captured once at creation,
		/// as IsShowEfficiency.
		/// </summary>
		public static GameObject CreateBuilding(Transform parent, int buildingDataId, TownSite townSite, int siteIndex, GameObject signBoardIconSpriteGo, Canvas canvas, bool isNewBuilding, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate("Prefab/Game/TownBuilding", parent);
			var component = go.AddComponent<TownBuilding>();
			component.DataId = buildingDataId;
			component.TownSite = townSite;
			component.SiteIndex = siteIndex;
			component.SignBoardIconGo = signBoardIconSpriteGo;
			component.Canvas = canvas;
			component.IsNewBuilding = isNewBuilding;
			component.IsShowEfficiency = G.IsShowInformation;
			if (isSetup)
				component.Setup();
			return go;
		}

		/// <summary>
		/// A viewer building carries only its data id and an EvGrade value and has no site or
		/// canvas links.
		/// </summary>
		public static GameObject CreateBuildingForViewer(Transform parent, int buildingDataId, int evGrade, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate("Prefab/Game/TownBuilding", parent);
			var component = go.AddComponent<TownBuildingForViewer>();
			component.DataId = buildingDataId;
			component.EvGrade = evGrade;
			if (isSetup)
				component.Setup();
			return go;
		}

		public static GameObject CreateTotem(Transform parent, Domain.TownTotemData totemData, WayPoint wayPoint, bool isSetup = true)
		{
			// The prefab path comes from the totem data row and is placed at the waypoint position
			// in local space, since worldPositionStays is false.
			var go = G.ResourceManager.Instantiate(totemData.Path, parent, false, wayPoint.Position);
			// A zero scale vector means the waypoint has no scale, so the prefab keeps its own;
			// applying zero would collapse the object. For example, Scale (0,0,0) leaves the
			// prefab scale, while Scale (2,2,1) is applied as is.
			if (wayPoint.Scale != Vector3.zero)
				go.transform.localScale = wayPoint.Scale;
			var component = go.AddComponent<TownTotem>();
			component.DataId = totemData.Id;
			if (isSetup)
				component.Setup();
			return go;
		}

		public static GameObject CreateTotemForViewer(Transform parent, Domain.TownTotemData totemData, WayPoint wayPoint, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate(totemData.Path, parent, false, wayPoint.Position);
			if (wayPoint.Scale != Vector3.zero)
				go.transform.localScale = wayPoint.Scale;
			var component = go.AddComponent<TownTotemForViewer>();
			component.DataId = totemData.Id;
			if (isSetup)
				component.Setup();
			return go;
		}

		/// <summary>
		/// Mirrors CreateTotem for mini-game objects: the prefab path and id come from the
		/// mini-game data, and the waypoint gives position and optional scale.
		/// </summary>
		public static GameObject CreateMiniGame(Transform parent, Domain.TownMiniGameData miniGameData, WayPoint wayPoint, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate(miniGameData.Path, parent, false, wayPoint.Position);
			if (wayPoint.Scale != Vector3.zero)
				go.transform.localScale = wayPoint.Scale;
			var component = go.AddComponent<TownMiniGame>();
			component.DataId = miniGameData.Id;
			if (isSetup)
				component.Setup();
			return go;
		}

		public static GameObject CreateMiniGameForViewer(Transform parent, Domain.TownMiniGameData miniGameData, WayPoint wayPoint, bool isSetup = true)
		{
			var go = G.ResourceManager.Instantiate(miniGameData.Path, parent, false, wayPoint.Position);
			if (wayPoint.Scale != Vector3.zero)
				go.transform.localScale = wayPoint.Scale;
			var component = go.AddComponent<TownMiniGameForViewer>();
			component.DataId = miniGameData.Id;
			if (isSetup)
				component.Setup();
			return go;
		}

		public static GameObject SpawnPeople(Transform parent, Domain.TownPeopleData peopleData, MapData mapData, PathFinder pathFinder, WayPoint wayPoint, bool isSetup = true)
		{
			// Moving units are instantiated at local zero instead of the waypoint position; the
			// waypoint is handed to Initialize together with the path finder.
			var spawnGo = G.ResourceManager.Instantiate(peopleData.PrefabPath, parent, false, Vector3.zero);
			var component = spawnGo.AddComponent<TownPeople>();
			// Initialize runs before DataId and MapData are assigned, so it cannot depend on them.
			// Setup, which runs afterwards, sees all three.
			component.Initialize(pathFinder, wayPoint);
			component.DataId = peopleData.Id;
			component.MapData = mapData;
			if (isSetup)
				component.Setup();
			return spawnGo;
		}

		public static GameObject SpawnPeopleForViewer(Transform parent, Domain.TownPeopleData peopleData, MapData mapData, PathFinder pathFinder, WayPoint wayPoint, bool isSetup = true)
		{
			var spawnGo = G.ResourceManager.Instantiate(peopleData.PrefabPath, parent, false, Vector3.zero);
			var component = spawnGo.AddComponent<TownPeopleForViewer>();
			component.Initialize(pathFinder, wayPoint);
			component.DataId = peopleData.Id;
			component.MapData = mapData;
			if (isSetup)
				component.Setup();
			return spawnGo;
		}

		/// <summary>
		/// Vehicles follow the same spawn order as people: Initialize, then the data id and map
		/// data, then an optional Setup.
		/// </summary>
		public static GameObject SpawnVehicle(Transform parent, Domain.TownVehicleData vehicleData, MapData mapData, PathFinder pathFinder, WayPoint wayPoint, bool isSetup = true)
		{
			var spawnGo = G.ResourceManager.Instantiate(vehicleData.Path, parent, false, Vector3.zero);
			var component = spawnGo.AddComponent<TownVehicle>();
			component.Initialize(pathFinder, wayPoint);
			component.DataId = vehicleData.Id;
			component.MapData = mapData;
			if (isSetup)
				component.Setup();
			return spawnGo;
		}

		/// <summary>
		/// Animals follow the same spawn order; there is no viewer variant for animals or vehicles.
		/// </summary>
		public static GameObject SpawnAnimal(Transform parent, Domain.TownAnimalData animalData, MapData mapData, PathFinder pathFinder, WayPoint wayPoint, bool isSetup = true)
		{
			var spawnGo = G.ResourceManager.Instantiate(animalData.Path, parent, false, Vector3.zero);
			var component = spawnGo.AddComponent<TownAnimal>();
			component.Initialize(pathFinder, wayPoint);
			component.DataId = animalData.Id;
			component.MapData = mapData;
			if (isSetup)
				component.Setup();
			return spawnGo;
		}
	}
}
