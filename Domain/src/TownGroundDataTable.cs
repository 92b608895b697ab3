/*
 * Ground data table that does no extra work after loading.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownGroundDataTable : GameDataTable<int, TownGroundData>
	{
		protected override void Loaded()
		{
		}
	}
}
