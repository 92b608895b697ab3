/*
 * Shows a building for viewing only: after the base setup it finds the building data by DataId
 * and, when the data exists, instantiates the prefab for EvGrade, so EvGrade must be set before
 * Setup.
 */
using Domain;
using UnityEngine;

namespace Mivorio
{
    public class TownBuildingForViewer : TownObject
    {
        // Variables    

        public TownBuildingForViewer()
        {

        }

        public int EvGrade
        {
            get;
            set;
        }

        // Funtions
        protected override void Awake()
        {
            base.Awake();
        }

        public override void Setup()
        {
            base.Setup();

            TownBuildingData buildingData = TownBuildingData.Table.TryGet(DataId);
            if (buildingData != null)
            {
                G.ResourceManager.Instantiate(buildingData.GetPrefabPath(EvGrade), transform);
            }
        }
    }
}
