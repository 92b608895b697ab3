/*
 * Town data table that adds nothing to loading.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownDataTable : GameDataTable<int, TownData>
	{
		protected override void Loaded()
		{
		}
	}
}
