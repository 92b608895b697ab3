/*
 * Opens the shared message-box prefab either as a one-button notice or as a Yes/No question, and
 * fills in its caption and text. It reports the player's choice through the handle's Hidden event
 * as a QuestionResult. Each Show method instantiates the dialog and calls GatherChildren to choose
 * the visible button group and look up its controls. It then wires those buttons to
 * HideWithResult. Hide turns a missing return value into No, so every callback receives a value it
 * can cast.
 */
using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
	public class IfMsgBox : UiDialog
	{
		#region Related methods
		/// <summary>
		/// A Success code shows nothing and returns a default handle. Any other code becomes its
		/// localized message, formatted with arg when one is given, under the Alert caption.
		/// </summary>
		public static UiDialogHandle ShowMsgBox(ResultCode code, string arg = null, UiManager.ModalOption option = UiManager.ModalOption.None)
		{
			if (code == ResultCode.Success)
			{
				return new UiDialogHandle();
			}

			return ShowMsgBox(arg != null ? code.ToMessage(arg) : code.ToMessage(), "#sb(Alert)", option);
		}

		public static UiDialogHandle ShowMsgBox(string msg, string caption, UiManager.ModalOption option = UiManager.ModalOption.None, QuestionResultDelegate callback = null)
		{
			// NoSoundEffect suppresses the manager's opening sound because each Show method plays
			// its own alert or question effect afterwards.
			var handle = G.UiManager.ShowModalPrefab("Prefab/Ui/MsgBoxDialog", option | UiManager.ModalOption.NoSoundEffect);
			var msgBox = (IfMsgBox)handle.Dialog;
			// Must run before the fields below are used, because it is what assigns _caption, _msg
			// and the buttons.
			msgBox.GatherChildren(false);

			if (callback != null)
			{
				handle.Hidden += (dlg, returnValue) => callback((QuestionResult)returnValue);
			}

			msgBox._caption.Text = caption;
			msgBox._msg.Text = msg;

			msgBox._yesButton.onClick.AddListener(() =>
			{
				// OK reports Yes as a QuestionResult, so the cast in the callback above
				// always succeeds.
				msgBox.HideWithResult(QuestionResult.Yes);
			});

			G.SoundManager.PlaySfx("Sound/Sfx/Alert");
			return handle;
		}

		public static UiDialogHandle ShowQuestionBox(string msg, string caption = "#sb(Alert)", QuestionResultDelegate callback = null, UiManager.ModalOption option = UiManager.ModalOption.None)
		{
			var handle = G.UiManager.ShowModalPrefab("Prefab/Ui/MsgBoxDialog", option | UiManager.ModalOption.NoSoundEffect);
			var msgBox = (IfMsgBox)handle.Dialog;
			msgBox.GatherChildren(true);

			if (callback != null)
			{
				handle.Hidden += (dlg, returnValue) => callback((QuestionResult)returnValue);
			}

			msgBox._caption.Text = caption;
			msgBox._msg.Text = msg;

			var yesButton = msgBox._yesButton;
			var noButton = msgBox._noButton;

			yesButton.onClick.AddListener(() =>
			{
				msgBox.HideWithResult(QuestionResult.Yes);
			});

			noButton.onClick.AddListener(() =>
			{
				msgBox.HideWithResult(QuestionResult.No);
			});

			G.SoundManager.PlaySfx("Sound/Sfx/Question");
			return handle;
		}


		/// <summary>
		/// If the player answers Yes, an already open shop is switched to the Gem tab instead of
		/// opening a second shop dialog.
		/// </summary>
		public static UiDialogHandle ShowGoToShopQuestionBox()
		{
			return ShowQuestionBox("#sb(NotEnoughGemGoToShop)", "#sb(Alert)",
				result =>
				{
					if (result == QuestionResult.Yes)
					{
						var dlg = G.UiManager.GetAlreadyOpenDialog<IfShopDialog>();

						if (dlg != null)
						{
							dlg.ChangeCategory(ShopCategoryType.Gem);
						}
						else
						{
							var param = new IfShopDialog.Param { OpenTab = ShopCategoryType.Gem };
							G.UiManager.ShowModalPrefab("Prefab/Ui/ShopDialog", UiManager.ModalOption.BlackCurtain, param);
						}
					}
				},
				UiManager.ModalOption.BlackCurtain);
		}
		#endregion Related methods

		#region Ui element members
		private TextLocalizer _caption;
		private TextLocalizer _msg;
		private Button _yesButton;
		private Button _noButton;
		#endregion Ui element members

		public enum QuestionResult
		{
			Yes,
			/// <summary>
			/// OK shares the value of Yes, so a notice's OK and a question's Yes compare equal.
			/// </summary>
			OK = Yes,
			No,
		}
		public delegate void QuestionResultDelegate(QuestionResult result);

		#region Overriden UiDialog methods
		public override bool IsHidableByEscapeInput
		{
			get
			{
				// Escape is refused only while a signed-in user is at the NewbieReward_Shop
				// tutorial step; with no user context it is allowed.
				return G.UserContext == null || G.UserContext.User.TutorialStep != TutorialStep.NewbieReward_Shop;
			}
		}
		#endregion Overriden UiDialog methods

		private void GatherChildren(bool isQuestionType)
		{
			_caption = transform.Find("CaptionText").GetComponent<TextLocalizer>();
			_msg = transform.Find("MsgText").GetComponent<TextLocalizer>();

			var questionTr = transform.Find("Question");
			var confirmTr = transform.Find("Confirm");
			questionTr.gameObject.SetActive(isQuestionType);
			// Exactly one of the two button groups is visible, matching the buttons that get bound
			// below.
			confirmTr.gameObject.SetActive(!isQuestionType);

			if (isQuestionType)
			{
				_yesButton = questionTr.Find("YesButton").GetComponent<Button>();
				_noButton = questionTr.Find("NoButton").GetComponent<Button>();
			}
			else
			{
				//No/Ok의 형태인 경우
				_yesButton = confirmTr.Find("OkButton").GetComponent<Button>();
			}
		}

		private void HideWithResult(QuestionResult result)
		{
			Hide(result);
		}

		public override void Hide(object returnValue = null)
		{
			// A plain Hide() with no value reports No, so the Hidden callbacks cast a
			// QuestionResult rather than null.
			if (returnValue != null)
			{
				base.Hide(returnValue);
			}
			else
			{
				base.Hide(QuestionResult.No);
			}
		}
	} // class IfMsgBox
} // namespace Mivorio
