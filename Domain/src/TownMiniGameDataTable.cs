/*
 * Mini game data table that does nothing extra when loaded.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownMiniGameDataTable : GameDataTable<int, TownMiniGameData>
	{
		protected override void Loaded()
		{
		}
	}
}
