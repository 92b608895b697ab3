/*
 * Vehicle data table; loading adds no indexing or checks.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownVehicleDataTable : GameDataTable<int, TownVehicleData>
	{
		protected override void Loaded()
		{
		}
	}
}
