using Domain;
using TrackableData;

namespace Domain
{
    /// <summary>
    /// Exists only so IL2CPP sees each generic tracker type constructed in code and keeps it in the
    /// build; nothing calls into these objects at run time.
    /// </summary>
    public class UnityIl2cppWorkaround
    {
        public static void Initialize()
        {
            //아무일도 없는것 같지만 IL2CPP는 리플렉션을 비롯해 런타임 정보를 필요로 하는 소스를 제대로 변환하지 못함.
            //IL2CPP's static analyze runtime-information is depends on executing flow.
            //So needs to the code what implies that material runtime-information is used.

            // Runtime-check Architecture from CS codes to IL2CPP codes
            // 크래시 에러가 신빙성이 없으니 소스 기반 로그. unity 버전 5.5.1
            // if IL2CPP's collector is not fixed by unity, the Stub's generic needs to fixed

            if(System.DateTime.UtcNow.Year > 1)
                return;

            int error = 0;
            object[] stubs = StubForTracker();

            foreach (var v in stubs)
            {
                if (v == null)
                    ++error;
            }

            if (error > 0)
                throw new System.Exception("Il2cppWorkaround got an error!");
        }

        /// <summary>
        /// Each entry names one tracker type used for player state; adding a new trackable type
        /// means adding its tracker here too.
        /// </summary>
        static object[] StubForTracker()
        {
            return new object[]
            {
                new TrackablePocoTracker<IUcUser>(),
                new TrackablePocoTracker<IUcPlayTown>(),
                new TrackableDictionaryTracker<System.Int32,UcPlaySite>(),
                new TrackableDictionaryTracker<System.Int32,UcPlayBuilding>(),
                new TrackableDictionaryTracker<System.Int32,UcTownRoute>(),
                new TrackableDictionaryTracker<System.Int32,UcTownStat>(),
                new TrackableDictionaryTracker<System.Int32,UcBuildingStat>(),
                new TrackableDictionaryTracker<System.Int32,UcAdviserStat>(),
                new TrackableDictionaryTracker<System.Int32,UcAssignedAdviser>(),
                new TrackableDictionaryTracker<System.Int64,UcBuff>(),
                new TrackablePocoTracker<IUcTownQuest>(),
                new TrackablePocoTracker<IUcQuestMission>(),
                new TrackablePocoTracker<IUcTimeQuest>(),
                new TrackableDictionaryTracker<System.Int32,UcAchievement>(),
                new TrackableDictionaryTracker<System.Int32,UcPurchasedShopProductCount>(),
                new TrackableDictionaryTracker<System.Int32,UcTownAlbum>(),
                new TrackableDictionaryTracker<System.Int32,UcMiniGameScore>(),
                new TrackableDictionaryTracker<System.Int32,UcUserValue>(),
                new TrackableDictionaryTracker<System.Int64,UcGift>(),
                new TrackableDictionaryTracker<System.Int32,UcTimeValue>()
            };
        }
    }

}
