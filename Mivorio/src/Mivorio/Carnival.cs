/*
 * Runs one carnival round for the town being played, after the constructor looks up its carnival
 * data. ProcessStartCarnival asks the server to start the round and switches to the carnival
 * music. ProcessStopCarnival picks the highest tapping goal reached, reports it to the server and,
 * through a volume callback, brings back the town music. Both coroutines show a wait dialog around
 * the server call; on a ResultException they show its code in a message box and stop early.
 */
using Akka.Interfaced;
using Domain;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mivorio
{
    public class Carnival
    {
        public Carnival()
        {
            // -1 means no goal reached; it stays so until ProcessStopCarnival finds one.
            this.GoalIndex = -1;

            var c = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            this.Data = TownCarnivalData.Table.TryGet(c.CarnivalDataId);
        }

        public TownCarnivalData Data { get; private set; }
        public CarnivalState State { get; private set; }

        public DateTime StartTime { get; set; }
        /// <summary>
        /// Seconds left: PlayTime minus seconds elapsed since StartTime. It goes negative once time
        /// is up and is only meaningful after a successful start.
        /// </summary>
        public double RemainTime { get { return this.Data.PlayTime - (DateTime.UtcNow - StartTime).TotalSeconds; } }
        public int TappingCount { get; set; }
        public int GoalIndex { get; private set; }

        public float ParaderMoveSpeedScale { get; set; }

        public Domain.CarnivalRewardData GetReward()
        {
            return this._reward;
        }

        public void SetRewarded()
        {
            this.State = CarnivalState.Rewarded;
        }

        public const int CarnivalGoalCount = 3;
        Domain.CarnivalRewardData _reward;

        public IEnumerator ProcessStartCarnival()
        {
	        UiManager.ShowWaitDialog(false);
	        var task = G.User.StartCarnival(this.Data.Id);
	        yield return task.WaitHandle;
	        UiManager.HideWaitDialog(false);

	        // On failure, State and StartTime stay unchanged and no start event is sent.
	        if (task.Exception != null) 
            {
		        var re = task.Exception as ResultException;
		        if(re != null)
		        {
			        yield return IfMsgBox.ShowMsgBox(re.ResultCode, null, UiManager.ModalOption.None).WaitForHide();
		        }
                yield break;
	        }
	
	        this.State = CarnivalState.Play;
	        this.StartTime = DateTime.UtcNow;
            this.ParaderMoveSpeedScale = 1.0f;

	        var e = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
	        G.SoundManager.Stop(e.TownBgm);
	        G.SoundManager.PlayBgm(e.CarnivalBgm, false);
            G.SoundManager.SetVolume(e.CarnivalBgm, 1.0f, 0.0f, null);

	        G.GameEventSystem.TriggerEvent(new GeCarnivalStarted()); 
        }

        public IEnumerator ProcessStopCarnival()
        {
            var e = TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            G.MainContext.GameUIMode = GameUIMode.Carnival;

            G.SoundManager.SetVolume(e.CarnivalBgm, 0.0f, 1.0f, () =>
                {
                    G.SoundManager.Stop(e.CarnivalBgm);
                    G.SoundManager.PlayBgm(e.TownBgm, true);
                });

	        G.GameEventSystem.TriggerEvent(new GeCarnivalStopped());
	        // Goals are scanned from highest to lowest, so the best one met wins. With thresholds
	        // 10, 30 and 60 and 45 taps, goal 2 fails and GoalIndex becomes 1; with 5 taps it
	        // stays -1 and no reward is set. RewardList needs at least CarnivalGoalCount entries.
	        for (int i = Carnival.CarnivalGoalCount-1; i >= 0; i--)
            {
		        if (this.TappingCount >= Data.RewardList[i].TappingCount)
                {
			        this.GoalIndex = i;
			        break;
		        }
	        }
	        // State and reward are set before the server call, so a failed call still leaves the
	        // carnival ended.
	        this.State = CarnivalState.End;

	        if (this.GoalIndex >= 0 && this.GoalIndex < Data.RewardList.Count) 
            {
		        this._reward = Data.RewardList[this.GoalIndex];
	        }

	        UiManager.ShowWaitDialog(false);
	        var task = G.User.StopCarnival(this.GoalIndex, this.TappingCount);
	        yield return task.WaitHandle;
	        UiManager.HideWaitDialog(false);

	        if (task.Exception != null) 
            {
		        var re = task.Exception as ResultException;
		
		        if(re != null)
		        {
			        yield return IfMsgBox.ShowMsgBox(re.ResultCode, null, UiManager.ModalOption.None).WaitForHide();
		        }
                yield break;
	        }
        }
    }
}
