/*
 * Shows up to three blueprint gacha results one after another as animated cards, then fires
 * confetti and reveals the OK button. OnShow stores the Param and starts Play, which bounces each
 * card in through ShowEachResult. That coroutine counts the blueprint pieces up grade by grade
 * and, each time a grade is crossed, waits on ShowUpgrade, which plays a before/after panel shared
 * by all cards. Every coroutine relies on the child references Awake looks up by path. Update
 * closes the dialog when the UI manager's modal count moves away from the value recorded after the
 * opening delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfBlueprintGachaDialog : UiDialog
	{
		/// <summary>
		/// Entries map in order onto the three cards; Play looks only at the first three.
		/// </summary>
		public class Param
		{
			public List<BlueprintGachaResult> ResultList { get; set; }
		}

		/// <summary>
		/// References to one card's child widgets, filled once in Awake and reused for every result
		/// shown on that card.
		/// </summary>
		private class BlueprintGachaItem
		{
			public GameObject Go { get; set; }
			public Image BackgroundImage { get; set; }
			public TextLocalizer NameText { get; set; }
			public Image BuildingImage { get; set; }
			public Transform EvTf { get; set; }
			public GameObject EvIconGo { get; set; }
			public Slider PieceProgressBar { get; set; }
			public Image PieceGroupImage { get; set; }
			public Text PieceCount { get; set; }
			public GameObject NewGo { get; set; }
			public GameObject TotalGo { get; set; }
			public Text TotalText { get; set; }
		}

		public Param ParamData { get; private set; }

		/// <summary>
		/// Holds three entries after Awake, in the same order as the cards and as ResultList.
		/// </summary>
		private List<BlueprintGachaItem> _gachaItems = new List<BlueprintGachaItem>();

		private RectTransform _evGradeUpRt;
		private RectTransform _upgradeImageRt;
		private RectTransform _beforeBuildingImageRt;
		private Image _beforeBuildingImage;
		/// <summary>
		/// Filled for indices 0 through MaxEvGrade, so the size of 5 fits only while MaxEvGrade is
		/// at most 4; the same holds for the after array.
		/// </summary>
		private Image[] _beforeEvIconArr = new Image[ 5 ];
		private RectTransform _afterBuildingImageRt;
		private Image _afterBuildingImage;
		private Image _afterBuildingImageBack;
		private Image[] _afterEvIconArr = new Image[ 5 ];
		private Transform _buttonRoot;
		private GameObject _backgroundFx;
		/// <summary>
		/// Zero means no count has been recorded yet, which turns off the check in Update.
		/// </summary>
		private int _modalCount;

		private void Awake()
		{
			Transform items = transform.Find( "Items" );
			// Expects children named BlueprintGachaItem0 to BlueprintGachaItem2 under Items; a
			// missing child makes Find return null and the calls that follow throw.
			for ( var i = 0; i < 3; ++i )
			{
				Transform rootTr = items.Find( string.Format( "BlueprintGachaItem{0}", i ) );
				BlueprintGachaItem item = new BlueprintGachaItem();
				item.Go = rootTr.gameObject;
				item.BackgroundImage = rootTr.Find( "Background" ).GetComponent<Image>();
				item.NameText = rootTr.Find( "NameText" ).GetComponent<TextLocalizer>();
				item.BuildingImage = rootTr.Find( "BuildingImage/Image" ).GetComponent<Image>();
				item.EvTf = rootTr.Find( "Ev" );
				item.EvIconGo = item.EvTf.Find( "EvIcon" ).gameObject;
				item.PieceProgressBar = rootTr.Find( "PieceProgressBar" ).GetComponent<Slider>();
				item.PieceGroupImage = item.PieceProgressBar.transform.Find( "GroupIcon" ).GetComponent<Image>();
				item.PieceCount = item.PieceProgressBar.transform.Find( "PieceCount" ).GetComponent<Text>();
				item.NewGo = rootTr.Find( "New" ).gameObject;
				item.TotalGo = rootTr.Find( "Total" ).gameObject;
				item.TotalText = item.TotalGo.transform.Find( "Text" ).GetComponent<Text>();
				_gachaItems.Add( item );
			}
			_evGradeUpRt = transform.Find( "EvGradeUp" ).GetComponent<RectTransform>();
			_upgradeImageRt = _evGradeUpRt.Find( "Upgrade" ).GetComponent<RectTransform>();
			var beforeBuildingTr = _evGradeUpRt.Find( "Mask/BeforeBuilding" );
			_beforeBuildingImageRt = beforeBuildingTr.Find( "Image" ).GetComponent<RectTransform>();
			_beforeBuildingImage = _beforeBuildingImageRt.GetComponent<Image>();
			var beforeEvTr = beforeBuildingTr.Find( "Ev" );
			// Looks up icons named EvIcon0 up to EvIcon followed by MaxEvGrade, one per grade
			// including grade 0.
			for ( var i = 0; i <= GameConst.Data.MaxEvGrade; ++i )
			{
				_beforeEvIconArr[i] = beforeEvTr.Find( string.Format( "EvIcon{0}", i ) ).GetComponent<Image>();
			}
			var afterBuildingTr = _evGradeUpRt.Find( "Mask/AfterBuilding" );
			_afterBuildingImageRt = afterBuildingTr.Find( "Image" ).GetComponent<RectTransform>();
			_afterBuildingImage = _afterBuildingImageRt.GetComponent<Image>();
			_afterBuildingImageBack = afterBuildingTr.Find( "Back" ).GetComponent<Image>();
			var afterEvTr = afterBuildingTr.Find( "Ev" );
			for ( var i = 0; i <= GameConst.Data.MaxEvGrade; ++i )
			{
				_afterEvIconArr[i] = afterEvTr.Find( string.Format( "EvIcon{0}", i ) ).GetComponent<Image>();
			}
			_buttonRoot = transform.Find( "ButtonRoot" );
			_buttonRoot.Find( "OkButton" ).GetComponent<Button>().onClick.AddListener( OnDialogCloseButtonClick );
		}

		public override void OnShow( object param )
		{
			// The as cast gives null for any other argument type, and Play then throws when it
			// reads ResultList.
			this.ParamData = param as Param;
			StartCoroutine( Play() );
		}

		public override void Hide( object returnValue = null )
		{
			// Clearing the count before hiding keeps Update from calling Hide again on later
			// frames.
			_modalCount = 0;
			base.Hide( returnValue );
		}

		private void Update()
		{
			// Once a count is recorded, any difference from the manager's current modal count, in
			// either direction, closes this dialog.
			if ( _modalCount != 0 && _modalCount != G.UiManager.GetModalCount() )
			{
				Hide();
			}
		}

		private IEnumerator Play()
		{
			// The OK button stays hidden until the last card and the confetti have played.
			TweenHelper.PlayHide( _buttonRoot, true );
			for ( var i = 0; i < 3; ++i )
			{
				var gachaItem = _gachaItems[i];
				// Cards start at zero scale so ShowEachResult can bounce them in; cards with no
				// result are switched off straight away.
				gachaItem.Go.transform.localScale = Vector3.zero;
				gachaItem.Go.SetActive( i < ParamData.ResultList.Count );
			}
			yield return new WaitForSeconds( 0.5f );
			// Recorded only after the delay, so the Update check stays off during the opening half
			// second.
			_modalCount = G.UiManager.GetModalCount();
			for ( var i = 0; i < 3; ++i )
			{
				var gachaItem = _gachaItems[i];
				if ( i < ParamData.ResultList.Count )
				{
					gachaItem.Go.SetActive( true );
					var result = ParamData.ResultList[i];
					// Each card waits for the previous card's whole sequence, including any
					// upgrade panels it opened.
					yield return ShowEachResult( result, gachaItem );
				}
				else
				{
					gachaItem.Go.SetActive( false );
				}
			}
			var fx = G.ResourceManager.Instantiate( "Prefab/Fx/Confetti_01", transform );
			G.UiManager.AdjustUiFx( fx.transform, -5 );
			G.SoundManager.PlaySfx( "Sound/Sfx/GachaOpen2" );
			yield return new WaitForSeconds( 0.7f );
			TweenHelper.PlayShow( _buttonRoot );
		}

		private IEnumerator ShowEachResult( BlueprintGachaResult result, BlueprintGachaItem gachaItem )
		{
			int dataId = result.DataId;
			var buildingData = TownBuildingData.Table.TryGet( dataId );
			var buildingStat = G.UserContext.GetBuildingStat( dataId );
			var isNew = result.IsNew();
			gachaItem.NewGo.SetActive( isNew );
			if ( isNew )
			{
				// The New badge waits 0.5 s, swings to 20 and then -20 degrees, and the sequence
				// repeats 6 times as a yoyo.
				DOTween.Sequence()
					.AppendInterval( 0.5f )
					.Append( gachaItem.NewGo.transform.DORotate( new Vector3( 0, 0, 20 ), 0.2f ) )
					.Append( gachaItem.NewGo.transform.DORotate( new Vector3( 0, 0, -20 ), 0.2f ) )
					.SetLoops( 6, LoopType.Yoyo );
			}
			var tempFx = Pooled.SpawnFx( "SmokeDust", gachaItem.Go.transform, null, null, null );
			G.UiManager.AdjustUiFx( tempFx, 1 );
			G.SoundManager.PlaySfx( "Sound/Sfx/Pop" );
			var evNeedCount = GameConst.Data.GetEvNeedCountByEvGrade( result.OldEvGrade, buildingData.GradeType );
			// The bar first shows the state before the draw: for example, 3 old pieces with 10
			// needed gives a bar value of 0.3 and the text "3 / 10".
			gachaItem.PieceProgressBar.value = ( float )result.OldEvPieceCount / ( float )evNeedCount;
			gachaItem.PieceCount.text = string.Format( "{0} / {1}", result.OldEvPieceCount, evNeedCount );
			gachaItem.BackgroundImage.sprite = G.ResourceManager.Load<Sprite>( string.Format( "Texture/Ui/Blueprint_{0}", buildingData.GradeType ) );
			gachaItem.NameText.Text = buildingData.Name;
			gachaItem.BuildingImage.sprite = G.ResourceManager.Load<Sprite>( buildingData.GetImagePath( result.OldEvGrade ) );
			gachaItem.PieceGroupImage.sprite = G.ResourceManager.Load<Sprite>( string.Format( "Texture/Ui/BuildingGroup_{0}", buildingData.GroupType ) );
			yield return gachaItem.Go.transform.DOScale( 1, 0.5f ).SetEase( Ease.OutBounce ).SetDelay( 0.2f ).WaitForCompletion();
			var totalCount = 0;
			// Visits every grade from old to new inclusive; when the grade does not change, the
			// loop runs once and only counts pieces.
			for ( var grade = result.OldEvGrade; grade <= result.NewEvGrade; ++grade )
			{
				gachaItem.BuildingImage.sprite = G.ResourceManager.Load<Sprite>( buildingData.GetImagePath( grade ) );
				// Adds grade-many icon copies under EvTf on each pass after removing the copies
				// from earlier passes.
				foreach ( Transform child in gachaItem.EvTf )
				{
					if ( child.gameObject != gachaItem.EvIconGo )
					{
						Destroy( child.gameObject );
					}
				}
				// Makes grade-many copies of the template icon; the template itself is kept out of
				// the cleanup above.
				for ( var i = 0; i < grade; ++i )
				{
					G.ResourceManager.Instantiate( gachaItem.EvIconGo, gachaItem.EvTf );
				}
				if ( grade < GameConst.Data.MaxEvGrade )
				{
					evNeedCount = GameConst.Data.GetEvNeedCountByEvGrade( grade, buildingData.GradeType );
					// Example: old grade 1 with 7 pieces, new grade 2 with 2 pieces, 10 needed at
					// grade 1. Grade 1 steps from 7 to 10, adding 3, and then opens the upgrade
					// panel. Grade 2 steps from 0 to 2, adding 2, for a total of 5.
					var startPiece = ( grade == result.OldEvGrade ) ? result.OldEvPieceCount : 0;
					var endPiece = ( grade == result.NewEvGrade ) ? result.NewEvPieceCount : evNeedCount;
					for ( var piece = startPiece; piece <= endPiece; ++piece )
					{
						gachaItem.PieceProgressBar.value = ( float )piece / ( float )evNeedCount;
						gachaItem.PieceCount.text = string.Format( "{0} / {1}", piece, evNeedCount );
						// The first step only redraws the starting value; each later step adds one
						// piece to the total and plays a sound.
						if ( piece != startPiece )
						{
							G.SoundManager.PlaySfx( "Sound/Sfx/Idea" );
							totalCount++;
						}
						yield return new WaitForSeconds( 0.15f );
					}
				}
				else
				{
					// At the top grade no pieces are stepped, so the total excludes any pieces
					// gained there.
					gachaItem.PieceProgressBar.value = 1;
					gachaItem.PieceCount.text = "MAX";
				}
				if ( grade < result.NewEvGrade )
				{
					// The panel shows the move to the next grade before the next pass redraws this
					// card at that grade.
					yield return ShowUpgrade( buildingData, ( grade + 1 ) ); 
				}
			}
			gachaItem.TotalGo.SetActive( true );
			// With the example above, the badge reads "X5".
			gachaItem.TotalText.text = string.Format( "X{0}", totalCount );
			gachaItem.TotalGo.transform.localScale = Vector3.zero;
			yield return gachaItem.TotalGo.transform.DOScale( 1, 0.5f ).SetEase( Ease.OutBounce ).SetDelay( 0.2f ).WaitForCompletion(); 
			yield return new WaitForSeconds( 0.2f );
		}

		/// <summary>
		/// Plays the shared panel for reaching evGrade. It widens the panel, drops in the images
		/// for the previous and new grade, and reveals the grade icons one at a time. It then
		/// closes the panel and resets the icons so the next call starts from the same state.
		/// </summary>
		private IEnumerator ShowUpgrade( TownBuildingData buildingData, int evGrade )
		{
			// The zero width is set only on first use; after that, the end of the previous call
			// has already scaled the panel back to zero on x.
			if ( !_evGradeUpRt.gameObject.activeSelf )
			{
				_evGradeUpRt.gameObject.SetActive( true );
				_evGradeUpRt.localScale = new Vector3( 0, 1, 1 );
			}
			// Both images are moved 300 units up so the sequence can drop them into place at y 0.
			_beforeBuildingImageRt.anchoredPosition = new Vector2( _beforeBuildingImageRt.anchoredPosition.x, 300 );
			_afterBuildingImageRt.anchoredPosition = new Vector2( _afterBuildingImageRt.anchoredPosition.x, 300 );
			_afterBuildingImageBack.color = ColorEx.ClearWhite;
			yield return _evGradeUpRt.DOScaleX( 1, 0.5f ).WaitForCompletion();
			_beforeBuildingImage.sprite = G.ResourceManager.Load<Sprite>( buildingData.GetImagePath( evGrade - 1 ) );
			_afterBuildingImage.sprite = G.ResourceManager.Load<Sprite>( buildingData.GetImagePath( evGrade ) );
			yield return DOTween.Sequence()
				.Append( _beforeBuildingImageRt.DOAnchorPosY( 0, 0.5f ).SetEase( Ease.OutBack ) )
				.Append( _afterBuildingImageRt.DOAnchorPosY( 0, 0.5f ).SetEase( Ease.OutBack ) )
				.AppendCallback
				( 
					delegate
					{
						_afterBuildingImageBack.DOFade( 1, 0.5f );
						// Infinite loop; the spin of an earlier upgrade is killed first, so later
						// upgrades do not stack their spins.
						_afterBuildingImageBack.transform.DOKill();
						_afterBuildingImageBack.transform.DOLocalRotate( new Vector3( 0, 0, -360 ), 4.0f, RotateMode.WorldAxisAdd ).SetEase( Ease.Linear ).SetLoops( -1 );
					}
				)
				.WaitForCompletion();
			G.SoundManager.PlaySfx( "Sound/Sfx/EvUp" );
			// There is one step per icon, counting grade 0. For example, evGrade 2 gives three
			// steps: icons 0 and 1 appear on both sides, icon 2 only on the after side, and the
			// sounds run from EvUp1 to EvUp3.
			int evGradeUi = evGrade + 1;
			for ( var i = 0; i < evGradeUi; ++i )
			{
				if ( i == evGradeUi - 1 )
				{
					_afterEvIconArr[i].gameObject.SetActive( true );
					_afterEvIconArr[i].DOFade( 1, 0.5f );
					_afterEvIconArr[i].transform.DOScale( 1, 0.5f );
				}
				else
				{
					_beforeEvIconArr[i].gameObject.SetActive( true );
					_beforeEvIconArr[i].DOFade( 1, 0.5f );
					_beforeEvIconArr[i].transform.DOScale( 1, 0.5f );
					_afterEvIconArr[i].gameObject.SetActive( true );
					_afterEvIconArr[i].DOFade( 1, 0.5f );
					_afterEvIconArr[i].transform.DOScale( 1, 0.5f );
				}
				G.SoundManager.PlaySfx( string.Format( "Sound/Sfx/EvUp{0}", i + 1 ) );
				yield return new WaitForSeconds( 0.5f );
			}
			yield return new WaitForSeconds( 1.0f );
			yield return _evGradeUpRt.DOScaleX( 0, 0.3f ).WaitForCompletion();
			// Hidden, transparent and triple-scale is the starting state that the next call's fade
			// and scale tweens grow from.
			for ( var i = 0; i <= GameConst.Data.MaxEvGrade; ++i )
			{
				_beforeEvIconArr[i].gameObject.SetActive( false );
				_beforeEvIconArr[i].color = ColorEx.ClearWhite;
				_beforeEvIconArr[i].transform.localScale = Vector3.one * 3;
				_afterEvIconArr[i].gameObject.SetActive( false );
				_afterEvIconArr[i].color = ColorEx.ClearWhite;
				_afterEvIconArr[i].transform.localScale = Vector3.one * 3;
			}
			yield return new WaitForSeconds( 0.5f );
		}
	}
}
