/*
 * Draws random town buildings for a blueprint gacha, limited by chapter. Initialize must run
 * first: per grade, it keeps the non-start buildings sorted by AvailableChapter and a table of how
 * many are unlocked at each chapter. PickOne draws a grade from the gacha's pick entries and walks
 * down to grade 0 until it finds an unlocked, non-excluded building, then draws a piece count.
 * Pick repeats PickOne gachaData.Count times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace Domain
{
    public class BlueprintPicker
    {
        private class GradeEntry
        {
            public List<TownBuildingData> DataList { get; set; }
            public int MaxAvailableChapter { get; set; }
            /// <summary>
            /// Entry c holds how many buildings in DataList have AvailableChapter at most c, so
            /// DataList.Take(CountOfLevelList[c]) is the set unlocked at chapter c.
            /// </summary>
            public List<int> CountOfLevelList { get; set; }
        }

        private GradeEntry[] _entries; //index is same of TownBuildingGradeType
        private List<TownBuildingData> _buildingDataList;
        public ReadOnlyCollection<TownBuildingData> BuildingDataList
        {
            get { return _buildingDataList.AsReadOnly(); }
        }

        public bool IsInitialized()
        {
            return _entries != null;
        }

        public void Initialize(IEnumerable<TownBuildingData> townBuildingDataList)
        {
            Array enumerateOfGradeTypes = Enum.GetValues(typeof(TownBuildingGradeType));

            _buildingDataList = townBuildingDataList.Where(v => !v.IsStartBuilding)
                                                    .OrderBy(v => v.GradeType)
                                                    .ThenBy(v => v.AvailableChapter)
                                                    .ThenBy(v => v.Id)
                                                    .ToList();
            

            _entries = new GradeEntry[enumerateOfGradeTypes.Length];
            foreach (TownBuildingGradeType grade in enumerateOfGradeTypes)
            {
        
                var entry = new GradeEntry();

                var dataList = townBuildingDataList.Where(v => !v.IsStartBuilding && v.GradeType == grade).OrderBy(v => v.AvailableChapter).ToList();

                // Max throws on an empty sequence, so every grade needs at least one non-start
                // building.
                int maxAvailableChapter = dataList.Max(v => v.AvailableChapter);
                /*
                ex DoubleHelix    [1,3] 
                ex DoubleStairs   [1,2,3] 
                ex Pagoda         [1,2,3,4,5] 
                */
                var countOfLevelList = new List<int>();
                int availableIndex = 0;
                // Walks chapter l and the sorted list together: while the current building unlocks
                // after l, the count so far is recorded and l advances, and when it unlocks
                // exactly at l the index moves past it. Trace for chapters [1,3]: l=0 records 0;
                // at l=1 the index passes the chapter-1 building, then l=1 and l=2 record 1, and
                // the final Add appends 2, giving [0,1,1,2]. A negative AvailableChapter reaches
                // the throw.
                for (int l = 0; l < maxAvailableChapter; )
                {
                    int availableChapter = dataList[availableIndex].AvailableChapter;
                    if (l < availableChapter)
                    {
                        countOfLevelList.Add(availableIndex);
                        ++l;
                    }
                    else if (l == availableChapter)
                    {
                        ++availableIndex;
                    }
                    else
                    {
                        throw new InvalidOperationException("AvailableChapter count failed");
                    }
                }
                countOfLevelList.Add(dataList.Count);

                entry.DataList = dataList;
                entry.MaxAvailableChapter = maxAvailableChapter;
                entry.CountOfLevelList = countOfLevelList;

                _entries[(int)grade] = entry;
            }
           
        }

        public Tuple<int/* building id*/, int /* piece count*/> PickOne(BlueprintGachaData gachaData, int chapter)
        {
            return PickOne(gachaData, chapter, null);
        }

        public Tuple<int /* building id*/, int /* piece count*/> PickOne(BlueprintGachaData gachaData, int chapter, IEnumerable<int> exceptIdList)
        {
            var gradeIdList = gachaData.GetGradePickPbList();
            // The same index is used on PickDataList, which relies on GetGradePickPbList keeping
            // PickDataList's order.
            var gradeIndex = Algorithm.PickRandomIndex(gradeIdList);

            var pickData = gachaData.PickDataList[gradeIndex];
            TownBuildingGradeType grade = pickData.Grade;

            // Falls back to lower grade values when the drawn grade has nothing unlocked or
            // everything unlocked is excluded; chapters past MaxAvailableChapter clamp to the last
            // table slot.
            for (int g = (int)grade; g >= 0; --g)
            {
                GradeEntry gradeEntry = _entries[g];
                var availableIndex = Math.Min(chapter, gradeEntry.MaxAvailableChapter);
                var count = gradeEntry.CountOfLevelList[availableIndex];

                if (count > 0)
                {
                    var idEnumerable = gradeEntry.DataList.Take(count).Select(v => v.Id);
                    // idEnumerable is lazy. With exclusions the count is recomputed from what
                    // remains, and if nothing remains the next lower grade is tried.
                    if (exceptIdList != null && exceptIdList.Count() > 0)
                    {
                        idEnumerable = idEnumerable.Except(exceptIdList);
                        count = idEnumerable.Count();
                        if (count <= 0)
                            continue;
                    }

                    int rand = XorRand.StaticRange(0, count);
                    int buildingId = idEnumerable.Skip(rand).First();

                    // The piece count comes from the pick entry of the grade actually used, which
                    // may be lower than the grade drawn above.
                    pickData = gachaData.GetPickData((TownBuildingGradeType)g);
                    ReadOnlyCollection<int> pieceIdList = pickData.GetPiecePbList();
                    if (pieceIdList != null && pieceIdList.Count > 0)
                    {
                        var pieceIndex = Algorithm.PickRandomIndex(pieceIdList);
                        var pieceData = pickData.PieceDataList[pieceIndex];

                        return Tuple.Create(buildingId, pieceData.Count); //second is  piece count
                    }
                    else
                    {
                        return Tuple.Create(buildingId, 0); //second is  piece count
                    }
                }
            }

            return null;
        }

        public List<Tuple<int /* building id*/, int /* piece count*/>> Pick(BlueprintGachaData gachaData, int chapter, bool isDuplicable)
        {
            return Pick(gachaData, chapter, isDuplicable, null);
        }

        public List<Tuple<int /* building id*/, int /* piece count*/>> Pick(BlueprintGachaData gachaData, int chapter, bool isDuplicable, IEnumerable<int> exceptIdList)
        {
            List<Tuple<int /* building id*/, int /* piece count*/>> result = new List<Tuple<int, int>>(gachaData.Count);

            for (int i = 0; i < gachaData.Count; ++i)
            {
                IEnumerable<int> localExceptIdList;
                if (isDuplicable)
                {
                    localExceptIdList = exceptIdList;
                }
                else
                {
                    // When duplicates are not allowed, ids already in result join the exclusions.
                    // The Select is lazy, so it reads result as it stands when PickOne runs; with
                    // Count 3, the third call excludes the first two ids.
                    localExceptIdList = exceptIdList != null ? exceptIdList.Concat(result.Select(v => v.Item1)) : result.Select(v => v.Item1); /* already pick building id */
                }

                Tuple<int, int> tuple = PickOne(gachaData, chapter, localExceptIdList);
                if (tuple != null)
                {
                    result.Add(tuple);
                }
                else
                {
                    // A single failed draw discards the earlier picks and the whole call returns
                    // null.
                    return null;
                }
            }

            return result;
        }

        public int GetIndexOfGachaBuildingList(int id)
        {
            return _buildingDataList.FindIndex(v => v.Id == id);
        }
    }

}//namespace
