/*
 * Totem data table that adds nothing after loading.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownTotemDataTable : GameDataTable<int, TownTotemData>
	{
		protected override void Loaded()
		{
		}
	}
}
