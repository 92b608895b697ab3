/*
 * Computes and memoizes building income as BigInteger tables indexed by evolution grade, building
 * id and level. The base income for each level is built first; the cumulative income for a level
 * then adds a share of that level's base income to the previous level's total. Both tables are
 * filled up to the requested level on demand and extended later, never recomputed. The arrays are
 * static, so every instance shares them and each new instance replaces them.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Domain
{
	public class TownBuildingStatCache
	{
		TownBuildingDataTable _table;
		static Dictionary<int, List<BigInteger>>[] _baseProceedCache;
		static Dictionary<int, List<BigInteger>>[] _proceedsCaches;

		#region Initialize
		public TownBuildingStatCache(TownBuildingDataTable table)
		{
			_table = table;
			_baseProceedCache = new Dictionary<int, List<BigInteger>>[GameConst.Data.MaxEvGrade + 1];
			for (int i = 0; i <= GameConst.Data.MaxEvGrade; i++)
			{
				_baseProceedCache[i] = new Dictionary<int, List<BigInteger>>();
			}
			_proceedsCaches = System.Array.ConvertAll(_baseProceedCache, c => new Dictionary<int, List<BigInteger>>());
		}
		#endregion

		public void PrecalcBaseProceeds(TownBuildingData data, int level, int evGrade)
		{
			var cache = _baseProceedCache[evGrade];
			// Each grade's dictionary serves as its own lock, so different grades can fill at the
			// same time.
			lock (cache)
			{
				if (cache.ContainsKey(data.Id) == false)
				{
					// Index 0 holds a zero placeholder so that the list index equals the level.
					cache[data.Id] = new List<BigInteger> { 0 };
				}

				if (cache[data.Id].Count <= level)
				{
					for (int i = cache[data.Id].Count; i <= level; i++)
					{
						// Level 1 is the building's raw proceeds; each later level grows from the
						// one before it.
						if (i == 1)
						{
							cache[data.Id].Add(data.Proceeds);
						}
						else
						{
							BigInteger value = cache[data.Id][i - 1];
							// Applies on the step just past a big level boundary: if the interval
							// were 10, the value for level 11 is scaled by
							// ProceedsContinuousRefValueByBigLevel percent.
							if ((i - 1) % GameConst.Data.UpgradeBigLevelInterval == 0)
							{
								value = value * data.ProceedsContinuousRefValueByBigLevel / 100;
							}

							int refValue = GameConst.Data.GetProceedsRefValueByEvGrade(evGrade);
							if (refValue > 0)
							{
								// Integer division truncates: 150 at 110 percent gives 165, while
								// 155 gives 170.
								value = value * refValue / 100;
							}

							cache[data.Id].Add(value);
						}
					}
				}
			}
		}

		public BigInteger GetBaseProceeds(int dataId, int level, int evGrade)
		{
			TownBuildingData data = _table.TryGet(dataId);
			return GetBaseProceeds(data, level, evGrade);
		}

		public BigInteger GetBaseProceeds(TownBuildingData data, int level, int evGrade)
		{
			PrecalcBaseProceeds(data, level, evGrade);
			return _baseProceedCache[evGrade][data.Id][level];
		}

		/// <summary>
		/// Cumulative income per building, one table per evolution grade like the base income.
		/// </summary>
		public void PrecalcProceeds(TownBuildingData data, int level, int evGrade)
		{
			// The array is locked only while the per-building list is created; the filling below
			// locks that list instead, so different buildings proceed in parallel.
			lock (_proceedsCaches)
			{
				if (_proceedsCaches[evGrade].ContainsKey(data.Id) == false)
				{
					_proceedsCaches[evGrade][data.Id] = new List<BigInteger> { 0 };
				}
			}

			// Makes sure base income up to this level exists before the loop reads it.
			PrecalcBaseProceeds(data, level, evGrade);
			List<BigInteger> caches = _proceedsCaches[evGrade][data.Id];
			lock (caches)
			{
				if (caches.Count <= level)
				{
					for (int i = caches.Count; i <= level; i++)
					{
						if (i == 1)
						{
							caches.Add(data.Proceeds);
						}
						else
						{
							BigInteger baseProceeds = GetBaseProceeds(data, i, evGrade);

							// Adds the level's base income times (ProceedsRefValueByLevel - 100)
							// percent: a base of 200 with a value of 120 adds 40.
							BigInteger value = caches[i - 1] + baseProceeds * (data.ProceedsRefValueByLevel - 100) / 100;
							// Unlike the base table this tests the level itself, so reaching a big
							// level multiplies the whole running total once by
							// ProceedsOnceRefValueByBigLevel percent.
							if (i % GameConst.Data.UpgradeBigLevelInterval == 0)
							{
								value = value * data.ProceedsOnceRefValueByBigLevel / 100;
							}

							caches.Add(value);
						}
					}
				}
			}
		}

		public BigInteger GetProceeds(int dataId, int level, int evGrade)
		{
			TownBuildingData data = _table.TryGet(dataId);
			return GetProceeds(data, level, evGrade);
		}

		public BigInteger GetProceeds(TownBuildingData data, int level, int evGrade)
		{
			// Out-of-range grades return zero instead of indexing past the cache arrays.
			if (evGrade < 0 || evGrade > GameConst.Data.MaxEvGrade)
			{
				return 0;
			}

			PrecalcProceeds(data, level, evGrade);
			return _proceedsCaches[evGrade][data.Id][level];
		}
	}
}
