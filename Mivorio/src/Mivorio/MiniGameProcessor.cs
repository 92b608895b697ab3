using System;
using System.Collections;
using Domain;
using UnityEngine.SceneManagement;

namespace Mivorio
{
    /// <summary>
    /// A mini-game's round trip with the server: start (then the game's scene "MiniGame01",
    /// "MiniGame02"...), enter, at most one continue, and stop with the result. The game in play
    /// is G.MainContext.CurrentMiniGameContext, which stays set after the stop so that the town
    /// opens the mini-game dialog again.
    /// </summary>
    public static class MiniGameProcessor
    {
        static MainContext.MiniGameContext MiniGameContext { get { return G.MainContext.CurrentMiniGameContext; } }

        /// <summary>
        /// On an error the scene stays and the message is shown; a lack of gems offers the shop.
        /// </summary>
        public static IEnumerator ProcessStartMiniGame(int dataId, bool isUseGem)
        {
            UiManager.ShowWaitDialog(false);
            var task = G.User.StartMiniGame(dataId, isUseGem);
            yield return task.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (task.Exception != null)
            {
                yield return ShowError(task.Exception);
                yield break;
            }

            G.MainContext.CurrentMiniGameContext = new MainContext.MiniGameContext { GameId = task.Result.Item2, DataId = dataId };
            SceneManager.LoadScene(string.Format("MiniGame{0:D2}", dataId));
        }

        /// <summary>
        /// Shows the game's start dialog and waits until the player starts.
        /// </summary>
        public static IEnumerator ProcessEnterMiniGame()
        {
            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameStartDialog", UiManager.ModalOption.BlackCurtain).WaitForHide();
        }

        /// <summary>
        /// Offers a continue for an ad (already watched when the dialog closes) or for gems. The
        /// game goes on only if IsContinue is set afterwards.
        /// </summary>
        public static IEnumerator ProcessContinueMiniGame()
        {
            var handle = G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameContinueDialog", UiManager.ModalOption.BlackCurtain);
            yield return handle.WaitForHide();

            var isUseGem = Equals(handle.ReturnValue, IfMiniGameContinueDialog.Result.Gem);
            if (!isUseGem && !Equals(handle.ReturnValue, IfMiniGameContinueDialog.Result.Ad))
                yield break;

            UiManager.ShowWaitDialog(false);
            var task = G.User.ContinueMiniGame(MiniGameContext.GameId, isUseGem);
            yield return task.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (task.Exception != null)
            {
                yield return ShowError(task.Exception);
                yield break;
            }

            MiniGameContext.IsContinue = true;
            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameContinueWaitDialog", UiManager.ModalOption.BlackCurtain).WaitForHide();
        }

        /// <summary>
        /// Ends the game with its score and shows the result until the player closes it.
        /// </summary>
        public static IEnumerator ProcessStopMiniGame(int score)
        {
            UiManager.ShowWaitDialog(false);
            var task = G.User.StopMiniGame(MiniGameContext.GameId, score);
            yield return task.WaitHandle;
            UiManager.HideWaitDialog(false);

            if (task.Exception != null)
            {
                yield return ShowError(task.Exception);
                yield break;
            }

            yield return G.UiManager.ShowModalPrefab("Prefab/Ui/MiniGameResultDialog", UiManager.ModalOption.BlackCurtain, task.Result.Item2).WaitForHide();
        }

        static IEnumerator ShowError(Exception exception)
        {
            var re = exception as ResultException;
            if (re == null)
                yield break;

            if (re.ResultCode == ResultCode.NotEnoughGem)
                yield return IfMsgBox.ShowGoToShopQuestionBox().WaitForHide();
            else
                yield return IfMsgBox.ShowMsgBox(re.ResultCode).WaitForHide();
        }
    }
}
