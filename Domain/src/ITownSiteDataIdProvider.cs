using System.Collections.Generic;

namespace Domain
{
    /// <summary>
    /// Supplies site data ids and the totem buff data id for a town ground.
    /// </summary>
    public interface ITownSiteDataIdProvider
    {
        List<int> LoadTownSiteDataId(int townGroundDataId);
        int GetTotemBuffDataId(int townGroundDataId);
    }
}
