/*
 * Carnival data table that does no extra work after loading.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownCarnivalDataTable : GameDataTable<int, TownCarnivalData>
	{
		protected override void Loaded()
		{
		}
	}
}
