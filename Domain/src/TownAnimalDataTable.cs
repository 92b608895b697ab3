/*
 * Holds TownAnimalData rows keyed by Id, with no work done after load.
 */
using PelvarelLib.GameData;

namespace Domain
{
    public class TownAnimalDataTable : GameDataTable<int, TownAnimalData>
    {
        protected override void Loaded() { }
    }
}
