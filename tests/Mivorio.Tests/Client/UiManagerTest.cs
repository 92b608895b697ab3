/*
 * Runs the client UI headlessly. The constructor builds the named GUI objects and the prefab
 * components the dialogs need, then adds the scene driver, and the UI manager is taken from it.
 * Each test advances the engine with Player.Frame or Player.RunUntil and checks the state after
 * each step. Coroutines run on a bare MonoBehaviour host. The first test covers a question box
 * answered with Yes, then one closed with the back key. The second covers the show and hide count
 * of the wait dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Domain;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mivorio.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another rather than in parallel, which matters
    /// because the constructor changes static state such as Player.ResourcesPath and the prefabs
    /// that Resources returns.
    /// </summary>
    [Collection("Client")]
    public class UiManagerTest
    {
        /// <summary>
        /// Kept empty because it exists only to call StartCoroutine, which is an instance method of
        /// MonoBehaviour.
        /// </summary>
        public class Host : MonoBehaviour
        {
        }

        /// <summary>
        /// Read only after the GameSceneObject component has been added, because the constructor
        /// takes it at the end.
        /// </summary>
        private readonly UiManager _uiManager;

        /// <summary>
        /// Builds what GameScene holds for the UI: the GUI hierarchy UiManager looks up by name and
        /// the scene driver that owns the UiManager. Prefabs are engine assets, so Resources gives
        /// blank ones; they get here the components the code finds on them.
        /// </summary>
        public UiManagerTest()
        {
            // Folder is repo/Mivorio/Resources/GameData, so this sets repo/Mivorio/Resources, and
            // a path such as "Prefab/Ui/MsgBoxDialog" is looked up under that folder.
            Player.ResourcesPath = Path.GetDirectoryName(GameData.Folder);
            Player.Reset();
            new GameObject("GUICamera", typeof(Camera));
            var canvas = new GameObject("GUICanvas", typeof(RectTransform), typeof(CanvasScaler));
            canvas.transform.SetParent(new GameObject("GUI").transform);
            foreach (var name in new[] { "Hud", "Dialog", "Block" })
            {
                new GameObject(name, typeof(RectTransform)).transform.SetParent(canvas.transform);
            }
            Prefab("Prefab/Ui/DialogCurtain").AddComponent<Image>();
            Prefab("Prefab/Ui/Common/WaitDialog").AddComponent<IfWaitDialog>();

            new GameObject("GameSceneObject").AddComponent<GameSceneObject>();
            _uiManager = G.UiManager;
        }

        /// <summary>
        /// The result is used without a check, so a path that Resources.Load cannot find fails with
        /// a NullReferenceException here. The object is returned so that callers can add more
        /// components to it.
        /// </summary>
        private static GameObject Prefab(string path)
        {
            var prefab = Resources.Load<GameObject>(path);
            prefab.AddComponent<RectTransform>();
            return prefab;
        }

        /// <summary>
        /// With worldPositionStays set to false, the child keeps the local values it was created
        /// with. Tests later find these children by the names given here, for example
        /// "Question/YesButton".
        /// </summary>
        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// ReturnValue is read only after WaitForHide completes, so seen stays empty while the
        /// dialog is open and gets exactly one entry per hidden dialog.
        /// </summary>
        private static IEnumerator ReadReturnValueAfterHide(UiDialogHandle handle, List<object> seen)
        {
            yield return handle.WaitForHide();
            seen.Add(handle.ReturnValue);
        }

        [Fact]
        public void ACoroutineWaitingForHideResumesWithTheValueTheDialogWasHiddenWith()
        {
            // Set before the box is shown because the caption assertion below expects the English
            // text for "#sb(Alert)".
            G.Language = Language.English;
            var box = Prefab("Prefab/Ui/MsgBoxDialog");
            box.AddComponent<IfMsgBox>();
            Child(box, "CaptionText").AddComponent<TextLocalizer>();
            Child(box, "MsgText").AddComponent<TextLocalizer>();
            var question = Child(box, "Question");
            Child(question, "YesButton").AddComponent<Button>();
            Child(question, "NoButton").AddComponent<Button>();
            Child(Child(box, "Confirm"), "OkButton").AddComponent<Button>();
            var host = new GameObject("Host").AddComponent<Host>();

            var handle = IfMsgBox.ShowQuestionBox("#sb(QuitMsg)", "#sb(Alert)");
            var hidden = new List<object>();
            handle.Hidden += (dlg, returnValue) => hidden.Add(returnValue);
            var seen = new List<object>();
            host.StartCoroutine(ReadReturnValueAfterHide(handle, seen));
            // After one frame the box is the top modal, but the coroutine has not resumed yet, so
            // seen is still empty.
            Player.Frame();
            Assert.Same(handle, _uiManager.GetLastModalHandle());
            Assert.Equal("Notice", handle.Dialog.transform.Find("CaptionText").GetComponent<TextLocalizer>().TextUi.text);
            Assert.Empty(seen);

            // The click hides the box at once. Visible and the modal count change with no frame in
            // between, but the coroutine only records the result on the next frame.
            handle.Dialog.transform.Find("Question/YesButton").GetComponent<Button>().onClick.Invoke();
            Assert.False(handle.Visible);
            Assert.Equal(0, _uiManager.GetModalCount());
            Player.Frame();
            Assert.Equal(new object[] { IfMsgBox.QuestionResult.Yes }, seen);
            // The Hidden event and the coroutine both see the same single value, Yes.
            Assert.Equal(seen, hidden);
            // The closed prefab dialog is gone once its close effect has played.
            Assert.True(Player.RunUntil(() => handle.Dialog == null, 30));

            // The back key closes a box with no answer, which counts as No.
            var escaped = IfMsgBox.ShowQuestionBox("#sb(QuitMsg)");
            // The seen list is shared with the first box, so after this box closes it should hold
            // Yes followed by No.
            host.StartCoroutine(ReadReturnValueAfterHide(escaped, seen));
            Player.Frame();
            _uiManager.GetLastModalHandle().Dialog.ProcessEscapeInput();
            Player.Frame();
            Assert.Equal(new object[] { IfMsgBox.QuestionResult.Yes, IfMsgBox.QuestionResult.No }, seen);
        }

        [Fact]
        public void WaitDialogStaysUpUntilEveryShowIsMatchedByAHide()
        {
            // Two shows and one frame give a single open wait dialog, and a second hide is needed
            // to close it.
            UiManager.ShowWaitDialog();
            UiManager.ShowWaitDialog();
            Player.Frame();
            var waitDialog = _uiManager.GetAlreadyOpenDialog<IfWaitDialog>();
            Assert.NotNull(waitDialog);
            // Only the counter closes it, not the back key.
            waitDialog.ProcessEscapeInput();

            // After one hide the count is still above zero, so the same instance stays open.
            UiManager.HideWaitDialog();
            Player.Frame();
            Assert.Same(waitDialog, _uiManager.GetAlreadyOpenDialog<IfWaitDialog>());

            // The last matching hide closes the dialog after the following frame.
            UiManager.HideWaitDialog();
            Player.Frame();
            Assert.Null(_uiManager.GetAlreadyOpenDialog<IfWaitDialog>());
        }
    }
}
