/*
 * Drives the carnival HUD. When the UI switches to carnival mode, it places three reward goals
 * along a progress bar, then updates a countdown and the bar every frame until time runs out, and
 * finally opens the reward dialog. Play waits first for the carnival context to exist and then for
 * the carnival to enter its Play state. The mode handler is registered only while this object is
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Domain;

namespace Mivorio
{
	public class IfCarnival : MonoBehaviour
	{
		public class RewardSlot
		{
			public Image RewardIcon { get; set; }
			public Text RewardText { get; set; }
		}

		/// <summary>
		/// Progress is the goal's position as a fraction of the bar, from 0 to 1.
		/// </summary>
		public class RewardGoal
		{
			public RectTransform Rt { get; set; }
			public Image Icon { get; set; }
			public Text Text { get; set; }
			public float Progress { get; set; }
		}

		private Text _timeText;
		private Slider _progressBar;
		private RectTransform _progressBarRt;
		private List<RewardSlot> _rewardSlotList = new List<RewardSlot>();
		private List<RewardGoal> _progressGoalList = new List<RewardGoal>();

		private void Awake()
		{
			var rewardsTr = transform.Find( "Rewards" );
			_timeText = transform.Find( "Time/Text" ).GetComponent<Text>();
			_progressBar = transform.Find( "ProgressBar" ).GetComponent<Slider>();
			_progressBarRt = _progressBar.GetComponent<RectTransform>();
			// Expects children named Reward0 to Reward2 and Goal0 to Goal2.
			for ( var i = 0; i < 3; ++ i )
			{
				_rewardSlotList.Add( new RewardSlot()
				{
					RewardIcon = rewardsTr.Find( string.Format( "Reward{0}/RewardIcon", i ) ).GetComponent<Image>(),
					RewardText = rewardsTr.Find( string.Format( "Reward{0}/RewardText", i ) ).GetComponent<Text>()
				} );
				var rewardGoalRt = _progressBar.transform.Find( string.Format( "Goal{0}", i ) ).GetComponent<RectTransform>();
				_progressGoalList.Add( new RewardGoal()
				{
					Rt = rewardGoalRt,
					Icon = rewardGoalRt.Find( "Icon" ).GetComponent<Image>(),
					Text = rewardGoalRt.Find( "Text" ).GetComponent<Text>()
				} );
			}
		}

		private void OnEnable()
		{
			G.GameEventSystem.RegisterHandler( typeof( GeGameUIModeChanged ), OnGeGameUIModeChanged );
		}

		private void OnDisable()
		{
			G.GameEventSystem.UnregisterHandler( typeof( GeGameUIModeChanged ), OnGeGameUIModeChanged );
		}

		private void OnGeGameUIModeChanged( IGameEvent arg )
		{
			// Other modes are ignored; each carnival mode event starts a new Play coroutine.
			var e = arg as GeGameUIModeChanged;
			if ( e.Mode == GameUIMode.Carnival )
			{
				StartCoroutine( Play() );
			}
		}

		private IEnumerator Play()
		{	
			while ( G.MainContext.Carnival == null )
			{
				yield return null;
			}
			TweenHelper.PlayShow( transform );
			var carnival = G.MainContext.Carnival;
			var carnivalData = carnival.Data;
			var iconPath = string.Empty;
			var valueText = string.Empty;
			// The last reward's tapping count fills the whole bar. For example, counts of 50, 100
			// and 200 place the goals at 0.25, 0.5 and 1.0 of the bar width. RewardList needs at
			// least three entries for the loop below.
			var maxTappingCount = ( float )carnivalData.RewardList.Last().TappingCount;
			for ( var i = 0; i < 3; ++ i )
			{
				var reward = carnivalData.RewardList[i];
				var rewardSlot = _rewardSlotList[i];
				var rewardGoal = _progressGoalList[i];
				// A multiplier of 150 percent shows as "x1.5".
				if ( reward.TappingGoldMultiplePercent > 0 )
				{
					rewardSlot.RewardIcon.sprite = G.ResourceManager.Load<Sprite>( "Texture/Ui/IC_Gold" );
					rewardSlot.RewardText.text = string.Format( "x{0:F1}", reward.TappingGoldMultiplePercent / 100f );
				}
				else
				{
					reward.Reward.GetIconPathAndValueText( out iconPath, out valueText );
					rewardSlot.RewardIcon.sprite = G.ResourceManager.Load<Sprite>( iconPath );
					rewardSlot.RewardText.text = valueText;
				}
				// Gold per tap is the per-second proceeds scaled by the carnival's tapping
				// percent; the goal label shows that gold times the goal's tap count.
				var reward1Tapping = G.UserContext.ProceedsAllSumPerSecond * G.MainContext.Carnival.Data.TappingGoldPercent / 100;
				var tappingCount = carnivalData.RewardList[i].TappingCount;
				var progress = tappingCount / maxTappingCount;
				rewardGoal.Rt.anchoredPosition = new Vector2( progress * _progressBarRt.sizeDelta.x, rewardGoal.Rt.anchoredPosition.y );
				rewardGoal.Icon.sprite = G.ResourceManager.Load<Sprite>( "Texture/Ui/IC_Carnival_star_off" );
				rewardGoal.Text.text = StringHelper.ConvertUnitNumberToString( reward1Tapping * tappingCount );
				rewardGoal.Progress = progress;
			}
			_timeText.text = string.Format( "{0:00} . 00", carnivalData.PlayTime );
			_progressBar.value = 0;
			yield return new WaitWhile( () => carnival.State != CarnivalState.Play );
			var progressGoalIndex = 0;
			while ( true )
			{
				var remainTime = carnival.RemainTime;
				if ( remainTime <= 0 )
				{
					_timeText.text = "00 . 00";
					break;
				}
				// For example, 7.25 seconds left shows "07 . 25"; capping the hundredths at 99
				// keeps a value such as 99.9 from being shown as "100".
				_timeText.text = string.Format( "{0:00} . {1:00}", ( int )remainTime, System.Math.Min( ( remainTime - ( int )remainTime ) * 100, 99 ) );
				_progressBar.value = carnival.TappingCount / maxTappingCount;
				// Starts at the first goal not yet reached, since goals rise in order; several
				// goals can light up in the same frame.
				for ( var i = progressGoalIndex; i < _progressGoalList.Count; ++ i )
				{
					var progressGoal = _progressGoalList[i];
					if ( _progressBar.value >= progressGoal.Progress )
					{
						progressGoal.Icon.sprite = G.ResourceManager.Load<Sprite>( "Texture/Ui/IC_Carnival_star_on" );
						progressGoal.Icon.transform.DOLocalJump( Vector3.up, 10, 1, 1, false ).SetRelative();
						progressGoalIndex ++;
					}
				}
				yield return null;
			}
			// After the countdown reaches zero, waits for the carnival to leave its Play state
			// before showing the reward dialog.
			yield return new WaitWhile( () => carnival.State == CarnivalState.Play );
			yield return new WaitForSeconds( 0.5f );
			G.UiManager.ShowModalPrefab( "Prefab/Ui/CarnivalRewardDialog", UiManager.ModalOption.BlackCurtain );
			TweenHelper.PlayHide( transform );
		}
	}
}
