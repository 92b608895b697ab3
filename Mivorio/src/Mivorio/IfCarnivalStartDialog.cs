/*
 * Shows the carnival intro with the town name and the carnival's play time. The start button
 * switches the game into the moving-cart mode and closes the dialog.
 */
using UnityEngine;

namespace Mivorio {
	public class IfCarnivalStartDialog : UiDialog
	{
		public override bool IsHidableByEscapeInput 
		{
			get { return G.UserContext.User.TutorialStep != Domain.TutorialStep.CarnivalStart; } // 튜토리얼에서 나갈 수 없도록
		}
		
		private TextLocalizer _messageText;
		private TextLocalizer _alertText;

		private void Awake()
		{
			transform.Find("CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnDialogCloseButtonClick);
			_messageText = transform.Find("MessageText").GetComponent<TextLocalizer>();
			_alertText = transform.Find("Content/AlertText").GetComponent<TextLocalizer>();
			transform.Find("Content/StartButton").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(OnStartButtonClick);
		}
		
		public override void OnShow(object param)
		{
			Refresh();
		}
		
		private void Refresh()
		{
			Domain.TownData townData = Domain.TownData.Table.TryGet(G.UserContext.PlayTown.DataId);
            Domain.TownCarnivalData townCarnivalData = Domain.TownCarnivalData.Table.TryGet(townData.CarnivalDataId);
            _messageText.Text = Domain.StringBagHelper.Translate("#sb(CarnivalStart_s)", Domain.StringBagHelper.Translate(townData.Name)); 
            // PlayTime is read as seconds and formatted through ConvertTimeSpanToString.
            _alertText.Text = Domain.StringBagHelper.Translate("#sb(CarnivalAlert_s)", StringHelper.ConvertTimeSpanToString(System.TimeSpan.FromSeconds(townCarnivalData.PlayTime), true, false, false));
		}
		
		private void OnStartButtonClick()
		{
			// Sets the mode before hiding, so the new mode is in place when the dialog closes.
			G.MainContext.GameUIMode = Domain.GameUIMode.FullScreenMovingCart;
			Hide();
		}
	}
}
