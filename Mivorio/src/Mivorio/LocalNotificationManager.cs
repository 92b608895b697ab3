/*
 * Schedules reminder notifications for when the player's buildings fill up, a time quest ends and
 * a totem buff expires, and forwards send, cancel and clear calls to the Android or iOS helper.
 * TrySendNotification gathers delays in seconds per Type. It then sends each positive delay with
 * the enum value as id, a translated platform-specific message and a badge count of 1. On other
 * platforms nothing is sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Domain;
using Mivorio;

namespace Mivorio
{
    public class LocalNotificationManager
    {
        /// <summary>
        /// The enum values double as notification ids: Harvest 0, TimeQuest 1, Totem 2, MiniGame 3.
        /// </summary>
        public enum Type
        {
            Harvest,
            TimeQuest,
            Totem,
            MiniGame,
        }

        public struct Entity
        {
            public float FireTime;
            public Type Type;
        }

        /// <summary>
        /// Title shared by all notifications, read once when the class is first used.
        /// </summary>
        static string title = Application.productName;

        public LocalNotificationManager()
        {
        }

        public void TrySendNotification()
        {
            // Nothing is scheduled after a forced quit or before the main context exists.
            if (G.IsForcedQuit)
                return;

            if (G.MainContext == null)
                return;

            // Maps each notification type to its delays in seconds.
            var notifyTable = new Dictionary<Type, List<int>>();

            Action<Type, int> addNotification = delegate (Type type, int time)
            {
                List<int> list;
                if(notifyTable.TryGetValue(type, out list))
                {
                    list.Add(time);
                }
                else
                {
                    notifyTable.Add(type, new List<int>{time});
                }
            };
            
            //하베스팅 
            var harvestTime = 0;
            // Only the latest fill time over all buildings is kept, so a single harvest reminder
            // fires when the last building is full; for example, buildings filling in 300 s and
            // 900 s give one reminder at 900 s.
            foreach (var playBuildingKeyValue in G.UserContext.PlayBuildings)
            {
                var dataId = playBuildingKeyValue.Key;
                var playBuilding = playBuildingKeyValue.Value;

                // 보상 할당이 완료된 상태이다.
                if (playBuilding.IsFull)
                    continue;

                var ucBuildingStat = G.UserContext.GetBuildingStat(playBuilding.DataId);
                
                // 한 사이클의 시간은 생산 시간
                var timeSpan = G.UserContext.Calculator.GetTownBuildingProductTime(playBuilding.Data, ucBuildingStat.EvGrade);
                // 보유 가능한 획득 총횟수
                var maxProceedsCycle = G.UserContext.GetMaxProceedsCycle();

                // 보상량이 가득차는 시간 
                var end = playBuilding.WorkStartTime.AddSeconds(timeSpan * maxProceedsCycle);
                // The fill time is work start plus production time per cycle times the cycle cap,
                // for example 600 s × 3 = 30 minutes after start; the seconds left are measured
                // against server time.
                var fillTimeSpan = (int)(end - G.MainContext.C2S(DateTime.UtcNow)).TotalSeconds;
                // Buildings that are already full, or within a second of it, are skipped.
                if(fillTimeSpan <= 1)
                    continue;

                if(fillTimeSpan > harvestTime)
                {
                    harvestTime = fillTimeSpan;
                }
            }
            if(0 < harvestTime)
            {
                addNotification(Type.Harvest, harvestTime);
            }
            
            // 타임퀘스트 
            if (G.UserContext.TimeQuest.State == QuestState.Playing)
            {
                var timeSpan = G.UserContext.TimeQuest.EndTime - G.MainContext.C2S(DateTime.UtcNow);
                if (timeSpan.TotalMinutes >= 15)    // 최소 15분 이상이면 예약 스케줄에 등록
                {
                    addNotification(Type.TimeQuest, (int)timeSpan.TotalSeconds);
                }
            }

            // Requires a GameObject named TownManager to exist in the loaded scene.
            var townManager = GameObject.Find("TownManager").GetComponent<TownManager>();
            TownTotem totem = townManager.GetTownTotem();
            if (totem != null)
            {
                var executeTotemData = TownTotemData.Table.TryGet(totem.DataId);
                
                // A reminder is set only while the totem's buff is active, for the moment it runs
                // out.
                if(G.UserContext.Buffs.ContainsKey(executeTotemData.Id))
                {
                    var ucBuff = G.UserContext.Buffs[executeTotemData.Id];
                    var remainTime = ucBuff.GetRemainTime(G.MainContext.C2S(DateTime.UtcNow));
                    addNotification(Type.Totem, (int)remainTime.TotalSeconds);
                }
            }

            foreach(var kv in notifyTable)
            {
                var type = kv.Key;
                var times = kv.Value;
                
                // The message key combines platform and type, for example
                // #sb(Notification_AOS_Harvest) on Android.
                var os = string.Empty;
                if(G.IsAndroid)
                    os = "AOS";
                else if(G.IsIOS)
                    os = "IOS";

                if(string.IsNullOrEmpty(os))
                    continue;

                var message = StringBagHelper.Translate(string.Format("#sb(Notification_{0}_{1})", os, type.ToString()));
                // Delays are sent in ascending order, and any delay of zero or less is skipped.
                times.Sort();
                foreach(var time in times)
                {
                    if(time <= 0)
                        continue;
                    // Every delay of one type uses the same id.
                    SendNotification((int)type, time, title, message, 1);
                }
            }
        }
        
        /// <summary>
        /// Routes one notification to the platform helper; only the Android call receives the id.
        /// </summary>
        public void SendNotification(int id, long delay, string title, string message, int badgeCount = 0)
        {
            // 밤 10시~ 오전 8시 사이에는 소리/진동 울리지 않도록
            var fireTime = DateTime.Now.AddSeconds(delay);
            // Silent when the local fire hour is 22 or later or 8 or earlier, so 08:30 is silent
            // and 09:00 is not.
            var isSilent = fireTime.Hour >= 22 || fireTime.Hour <= 8;

            if (G.IsAndroid)
            {
                AndroidLocalNotification.SendNotification(id, delay, title, message, badgeCount, isSilent);
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.SendNotification(delay, title, message, badgeCount, isSilent);
            }
        }

        /// <summary>
        /// Does nothing on platforms other than Android and iOS; the same holds for the two clear
        /// methods below.
        /// </summary>
        public void CancelAllNotification()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.CancelAllNotification();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.CancelAllNotification();
            }
        }

        public void ClearAllNotification()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.ClearAllNotification();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.ClearAllNotification();
            }
        }

        public void ClearBadgeCount()
        {
            if (G.IsAndroid)
            {
                AndroidLocalNotification.ClearBadgeCount();
            }
            else if (G.IsIOS)
            {
                IOSLocalNotification.ClearBadgeCount();
            }
        }
    }
}
