/*
 * Coroutine that estimates the server clock offset: it repeats SyncTime requests until four
 * succeed, keeps the sample with the lowest round-trip time, and stores that RTT and offset on
 * G.MainContext.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Mivorio
{
	public static class TimeSyncProcessor
	{
		public static IEnumerator ProcessSyncTime()
		{
			long minRtt = -1;
			long s2cInverval = 0;
			int syncCount = 0;
			while(syncCount < 4)
			{
				var task = G.MainContext.User.SyncTime(DateTime.UtcNow.Ticks);
				yield return task.WaitHandle;

				if(task.Exception == null)
				{
					long c1t = DateTime.UtcNow.Ticks;
					long rtt = c1t - task.Result.Item2;
					if(minRtt < 0 || rtt < minRtt)
					{
						// The midpoint of the round trip is taken as the client moment matching
						// server time Item3; e.g. rtt 100 ticks gives c1 = c1t - 50.
						long c1 = c1t - rtt / 2;
						minRtt = rtt;
						s2cInverval = c1 - task.Result.Item3;
					}
					++syncCount;
				}

				yield return new WaitForSeconds(0.2f);
			}

			G.MainContext.MinRtt = minRtt;
			G.MainContext.S2CInterval = TimeSpan.FromTicks(s2cInverval);
		}
	}
}
