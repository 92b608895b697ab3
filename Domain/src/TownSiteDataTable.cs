/*
 * Site data table with no extra work done on load.
 */
using PelvarelLib.GameData;

namespace Domain
{
	public class TownSiteDataTable : GameDataTable<int, TownSiteData>
	{
		protected override void Loaded()
		{
		}
	}
}
