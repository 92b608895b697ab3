/*
 * Manages modal dialogs on a Unity UI canvas. At construction it finds the GUI camera and the
 * canvas roots, then creates a shared curtain. Dialogs are shown either by instantiating a prefab
 * or by activating one already under the dialog root, and are kept in a list in opening order.
 * Every show and hide passes through ShowModalInternal or HideModal, which animate with DOTween,
 * call OnShow or OnHide, and then let AdjustCurtain re-place the curtain. Static counters record
 * wait-dialog requests, and only AdjustWaitDialog turns them into an opened or closed wait dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;


namespace Mivorio
{
    public class UiManager
    {
        /// <summary>
        /// Open immediate wait-dialog requests. The field is static, so the count is shared by all
        /// callers; ShowWaitDialog raises it and HideWaitDialog lowers it.
        /// </summary>
        private static int waitDialogShowCount = 0;
        /// <summary>
        /// Open delayed wait-dialog requests. The time below is recorded when this count goes from
        /// zero to one.
        /// </summary>
        private static int waitDialogDelayedShowCount = 0;
        private static float waitDialogDelayedShowTime;

        /// <summary>
        /// A shown dialog starts at this scale and grows to 1 over the open time, after the open
        /// delay. Closing shrinks it to 0 over the close time.
        /// </summary>
        private const float _dialogEffectStartScale = 0.2f;
        private const float _dialogOpenEffectTime = 0.5f;
        private const float _dialogOpenEffectDelayTime = 0.05f;
        private const float _dialogCloseEffectTime = 0.3f;
        private const float _dialogEffectFadeTime = 0.5f;

        /// <summary>
        /// Options combine with |. BlackCurtain darkens the curtain while any such dialog is open,
        /// and HasCustomCurtain dialogs don't call for the shared curtain. CurtainIgnore lets the
        /// curtain sit below that dialog. NoShowEffect and NoSoundEffect skip the animation and the
        /// sound. While an AlwaysLastSibling dialog is open, later dialogs are put one below the
        /// last child.
        /// </summary>
        [Flags]
        public enum ModalOption
        {
            None = 0,
            BlackCurtain = 1 << 0,
            HasCustomCurtain = 1 << 1,
            CurtainIgnore = 1 << 2,
            NoShowEffect = 1 << 3,
            NoSoundEffect = 1 << 4,
            AlwaysLastSibling = 1 << 5,
        }

        /// <summary>
        /// One open dialog: its handle, the options it was shown with, and whether it came from a
        /// prefab. A prefab dialog is destroyed on hide, while a scene dialog is only deactivated.
        /// </summary>
        private class ModalEntity
        {
            public UiDialogHandle Handle;
            public bool IsPrefab;
            public ModalOption Option;
        }
        /// <summary>
        /// Open dialogs in opening order. AdjustCurtain and GetLastModalHandle treat the last entry
        /// as the top.
        /// </summary>
        private readonly List<ModalEntity> _modalList = new List<ModalEntity>();
        /// <summary>
        /// Entities parked by MoveAllDialogToHidden until RestoreAllHiddenDialog puts them back.
        /// </summary>
        private List<ModalEntity> _hiddenDialogList = new List<ModalEntity>();
        private UnityEngine.UI.Image _dialogCurtainImage;
        /// <summary>
        /// Set by a forced ShowBlock. While set, only a forced HideBlock can clear the block.
        /// </summary>
        private bool _blockForced;

        public UiManager()
        {
            var cameraObj = GameObject.Find("GUICamera");
            if (cameraObj != null)
            {
                GuiCamera = cameraObj.GetComponent<Camera>();
            }
            else
            {
                GuiCamera = Camera.main;
            }

            // The hierarchy GUI/GUICanvas with Hud, Dialog and Block children has to exist. A
            // missing object makes these lookups throw a NullReferenceException.
            GuiRoot = GameObject.Find("GUI");
            GuiCanvas = GuiRoot.transform.FindChild("GUICanvas").gameObject;
            GuiHudRoot = GuiCanvas.transform.FindChild("Hud").gameObject;
            GuiDialogRoot = GuiCanvas.transform.FindChild("Dialog").gameObject;
            GuiBlockRoot = GuiCanvas.transform.FindChild("Block").gameObject;

            ReferenceResolution = GuiCanvas.GetComponent<CanvasScaler>().referenceResolution;
            GuiCanvasRect = GuiCanvas.GetComponent<RectTransform>().rect;

            // The curtain needs GuiCamera and GuiDialogRoot, so it is created last.
            CreateCurtain();
        }
        public Camera GuiCamera { get; private set; }
        public Vector2 ReferenceResolution { get; private set; }
        public Rect GuiCanvasRect { get; private set; }
        public GameObject GuiRoot { get; private set; }
        public GameObject GuiCanvas { get; private set; }
        public GameObject GuiHudRoot { get; private set; }
        public GameObject GuiDialogRoot { get; private set; }
        public GameObject GuiBlockRoot { get; private set; }
        public GameObject DialogCurtain { get; private set; }

        public GameObject FindFromDialogRoot(string name)
        {
            var transform = GuiDialogRoot.transform.Find(name);
            // Without a slash in the name, Find searches only direct children of the dialog root.
            return transform ? transform.gameObject : null;
        }

        public UiDialogHandle ShowModalPrefab(string prefabPath, ModalOption option = ModalOption.None, object param = null)
        {
            // Instantiated under the dialog root and flagged as a prefab, so hiding destroys this
            // object rather than deactivating it.
            var newObject = G.ResourceManager.Instantiate(prefabPath, GuiDialogRoot.transform, false);
            var dialog = newObject.GetComponent<UiDialog>();
            return ShowModalInternal(dialog, true, option, param);
        }

        public UiDialogHandle ShowModalPrefab(GameObject prefab, ModalOption option = ModalOption.None, object param = null)
        {
            var newObject = G.ResourceManager.Instantiate(prefab, GuiDialogRoot.transform, false);
            var dialog = newObject.GetComponent<UiDialog>();
            return ShowModalInternal(dialog, true, option, param);
        }

        public UiDialogHandle ShowModal<T>(T dialog, ModalOption option = ModalOption.None, object param = null)
            where T : UiDialog
        {
            // An already active dialog is refused, and null is returned instead of a second
            // handle.
            if (dialog.gameObject.activeSelf)
            {
                Debug.LogFormat("ShowModal Failed. (already active)");
                return null;
            }
            dialog.gameObject.SetActive(true);
            return ShowModalInternal(dialog, false, option, param);
        }

        public UiDialogHandle ShowModalRoot<T>(ModalOption option = ModalOption.None, object param = null)
            where T : UiDialog
        {
            // The dialog is looked up by its type name without a leading If, so IfWaitDialog would
            // be found as WaitDialog.
            var name = GetDialogName(typeof(T));
            var dialogObject = FindFromDialogRoot(name);
            if (dialogObject == null)
            {
                throw new Exception("ShowModalRoot not found: " + name);
            }
            var dialog = dialogObject.GetComponent<T>();
            if (dialog == null)
            {
                throw new Exception("ShowModalRoot type mismatched: " + name);
            }
            return ShowModal(dialog, option, param);
        }

        private UiDialogHandle ShowModalInternal(UiDialog dialog, bool isPrefab, ModalOption option, object param)
        {
			// Keeps an AlwaysLastSibling dialog above this one. The new dialog is made the last
			// child first, so minus one puts it just under the previous last.
			if (_modalList.Count(modal => (modal.Option & ModalOption.AlwaysLastSibling) != 0) > 0)
			{
				dialog.gameObject.transform.SetAsLastSibling();
				dialog.gameObject.transform.SetSiblingIndex(dialog.gameObject.transform.GetSiblingIndex() -1);
			}
			else
			{
				dialog.gameObject.transform.SetAsLastSibling();
			}
            // The open effect scales up from 0.2, slides from the dialog's AnchorPosition back to
            // its laid-out position, and fades in an attached Image. SetUpdate(true) runs these
            // tweens on unscaled time, so they still play when timeScale is zero.
            if ((option & ModalOption.NoShowEffect) == 0)
            {
                dialog.transform.localScale = Vector3.one * _dialogEffectStartScale;
                dialog.transform.DOScale(1, _dialogOpenEffectTime).SetDelay(_dialogOpenEffectDelayTime).SetEase(Ease.OutCubic).SetUpdate(true);

                // Dialog 의 앵커를 중앙에서 살짝 아래나 위쪽으로 조정할 수 있는데 서서히 앵커를 가운데로 이동한다.
                var rt = dialog.transform.GetComponent<RectTransform>();
                var originalPosition = rt.anchoredPosition;
                rt.anchoredPosition = dialog.AnchorPosition;
                rt.DOAnchorPos(originalPosition, _dialogOpenEffectTime).SetDelay(_dialogOpenEffectDelayTime).SetUpdate(true);

                // UiDialog 에 Image 컴포넌트가 있으면 Fade-In 하면서 열음.
                var image = dialog.GetComponent<UnityEngine.UI.Image>();
                if (image != null)
                {
                    image.color = ColorEx.ClearWhite;
                    image.DOFade(1, 0.25f).SetEase(Ease.OutCubic).SetUpdate(true);
                }
            }
            else
            {
                // Without the effect, scale and Image colour are set to their final values at
                // once.
                dialog.transform.localScale = Vector3.one;
                var image = dialog.GetComponent<UnityEngine.UI.Image>();
                if (image != null)
                {
                    image.color = Color.white;
                }
            }

            // Callers keep this handle. HideModal later fills in its ReturnValue and invokes its
            // Hidden callback.
            var uiHandle = new UiDialogHandle
            {
                Dialog = dialog,
                Visible = true,
            };
            _modalList.Add(new ModalEntity
            {
                Handle = uiHandle,
                IsPrefab = isPrefab,
                Option = option
            });
            // OnShow runs after the entity is listed, so code inside it already sees this dialog
            // as the top. The curtain is placed after that.
            dialog.OnShow(param);
            AdjustCurtain();
            if ((option & ModalOption.NoSoundEffect) == 0)
            {
				G.SoundManager.PlaySfx("Sound/Sfx/Popup");
            }
            return uiHandle;
        }

        public void SetInvisibleModalAll()
        {
			// Handles are only marked invisible, and running curtain tweens are completed. The
			// dialogs stay in the list and the curtain keeps its place.
			var list = new List<ModalEntity>(_modalList);
			foreach( var entity in list)
			{
				entity.Handle.Visible = false;
			}
			_dialogCurtainImage.DOKill(true);
        }

        internal bool HideModal(UiDialog dialog, object returnValue)
        {
            // Returns false when the dialog isn't in the open list, leaving everything untouched.
            int index = _modalList.FindIndex(m => m.Handle.Dialog == dialog);
            if (index == -1)
            {
                Debug.LogFormat("HideModal failed. (Dialog index invalid)");
                return false;
            }
            var entity = _modalList[index];
            // The entry is removed before OnHide and AdjustCurtain run, so both see the stack
            // without this dialog.
            _modalList.RemoveAt(index);

            var uiDialog = entity.Handle.Dialog.GetComponent<UiDialog>();
            if (uiDialog != null)
            {
                uiDialog.OnHide();
            }

            // A prefab dialog is destroyed, after the close tween time when animated. A scene
            // dialog is only deactivated, so ShowModal can open it again.
            if (entity.IsPrefab)
            {
                if ((entity.Option & ModalOption.NoShowEffect) == 0)
                {
                    var rt = dialog.transform.GetComponent<RectTransform>();
                    // Closing reverses the open effect: the dialog slides toward AnchorPosition,
                    // shrinks to zero, and fades any Image out in 0.15 seconds.
                    rt.DOAnchorPos(dialog.AnchorPosition, _dialogCloseEffectTime).SetUpdate(true);
                    dialog.transform.DOScale(0, _dialogCloseEffectTime).SetEase(Ease.OutCubic).SetUpdate(true);
                    var image = dialog.GetComponent<UnityEngine.UI.Image>();
                    if (image != null)
                    {
                        image.DOFade(0, 0.15f).SetEase(Ease.OutCubic).SetUpdate(true);
                    }
                    UnityEngine.Object.Destroy(entity.Handle.Dialog.gameObject, _dialogCloseEffectTime);
                }
                else
                {
                    UnityEngine.Object.Destroy(entity.Handle.Dialog.gameObject);
                }
            }
            else
            {
                entity.Handle.Dialog.gameObject.SetActive(false);
            }
            AdjustCurtain();

            // Visible and ReturnValue are set before Hidden is invoked, so the callback sees the
            // final result.
            entity.Handle.Visible = false;
            entity.Handle.ReturnValue = returnValue;
            if (entity.Handle.Hidden != null)
            {
                entity.Handle.Hidden(entity.Handle.Dialog, returnValue);
            }

            if ((entity.Option & ModalOption.NoSoundEffect) == 0)
            {
                G.SoundManager.PlaySfx("Sound/Sfx/PopupClose");
            }
            return true;
        }

        void CreateCurtain()
        {
            // The curtain is a child of the dialog root alongside the dialogs, so its sibling
            // index decides which dialogs it covers.
            DialogCurtain = G.ResourceManager.Instantiate("Prefab/Ui/DialogCurtain", GuiDialogRoot.transform, false);
            if (DialogCurtain != null)
            {
                var curtainRt = DialogCurtain.GetComponent<RectTransform>();
                // The curtain matches the camera's orthographic view: height is twice
                // orthographicSize and width follows the screen aspect. For example, size 5 on
                // 1920x1080 gives 10 by about 17.8.
                var height = (float)GuiCamera.orthographicSize * 2;
                var width = (float)height * Screen.width / Screen.height;
                curtainRt.sizeDelta = new Vector2(width, height);
                _dialogCurtainImage = DialogCurtain.GetComponent<UnityEngine.UI.Image>();
                DialogCurtain.SetActive(false);
            }
        }

        void AdjustCurtain()
        {
            // Running curtain tweens are completed first, so an earlier fade can't overwrite the
            // state set below.
            _dialogCurtainImage.DOKill(true);
            // No dialog calls for the shared curtain when the list is empty or every open dialog
            // has HasCustomCurtain. In that case the curtain fades out and is then deactivated.
            if (_modalList.Count(modal => (modal.Option & ModalOption.HasCustomCurtain) == 0) == 0)
            {
                _dialogCurtainImage.DOFade(0f, 0.5f).OnComplete(() =>
                {
                    if (DialogCurtain != null)
                    {
                        DialogCurtain.SetActive(false);
                    }
                }).SetUpdate(true);
            }
            else
            {
                var top = _modalList.Last();
                if ((top.Option & ModalOption.HasCustomCurtain) == 0)
                {
                    // count starts at 1 for the top and grows for each unbroken CurtainIgnore
                    // dialog from the top down. If the dialog root holds only the curtain and
                    // these dialogs in list order, the curtain lands just below the topmost dialog
                    // without CurtainIgnore. For example, with four dialogs whose top two have
                    // CurtainIgnore, count is 3 and the index is 4-3=1, under the second dialog.
                    var count = 1;
                    // Count for curtain ignore dialog.
                    foreach (var item in _modalList.AsEnumerable().Reverse())
                    {
                        if ((item.Option & ModalOption.CurtainIgnore) != 0)
                        {
                            count += 1; // for skip curtain ignore dialog.
                        } 
                        else
                        {
                            break;
                        }
                    }
                    DialogCurtain.transform.SetSiblingIndex(_modalList.Count - count);

                    // Any open dialog with BlackCurtain, not only the top one, darkens the curtain
                    // to 0.6 alpha. Otherwise the curtain stays active but fades to clear.
                    var blackCurtain = false;
                    foreach (var modal in _modalList)
                    {
                        if ((modal.Option & ModalOption.BlackCurtain) != 0)
                        {
                            blackCurtain = true;
                        }
                    }
                    if (blackCurtain)
                    {
                        if (!DialogCurtain.activeSelf)
                        {
                            DialogCurtain.SetActive(true);
                            // A newly activated curtain starts clear, so it fades in rather than
                            // appearing at full alpha.
                            _dialogCurtainImage.color = Color.clear;
                        }
                        if (_dialogCurtainImage.color.a < 0.6f)
                        {
                            _dialogCurtainImage.DOFade(0.6f, 0.5f).SetUpdate(true);
                        }
                    }
                    else
                    {
                        if (!DialogCurtain.activeSelf)
                        {
                            DialogCurtain.SetActive(true);
                            _dialogCurtainImage.color = Color.clear;
                        }
                        if (_dialogCurtainImage.color.a > 0f)
                        {
                            _dialogCurtainImage.DOFade(0f, 0.5f).SetUpdate(true);
                        }
                    }
                }
                else
                {
                    // A top dialog with HasCustomCurtain turns the shared curtain off at once,
                    // without fading.
                    DialogCurtain.SetActive(false);
                }
            }
        }

        public int GetModalCount()
        {
            return _modalList.Count;
        }

        public UiDialogHandle GetModalHandle<T>()
            where T : UiDialog
        {
            var name = GetDialogName(typeof(T));
            var dialogObject = G.UiManager.FindFromDialogRoot(name);
            if (dialogObject == null)
            {
                throw new Exception("ModalRoot not found: " + name);
            }
            var dialog = dialogObject.GetComponent<T>();
            if (dialog == null)
            {
                throw new Exception("ModalRoot type mismatched: " + name);
            }
            // Returns null when the dialog exists under the root but isn't currently open.
            return _modalList.Find(m => m.Handle.Dialog == dialog)?.Handle;
        }

        public UiDialogHandle GetLastModalHandle()
        {
            return _modalList.Any() ? _modalList.Last().Handle : null;
        }

        public UiDialogHandle GetOwnerModalHandle(GameObject go)
        {
            // Walks from the object up through its parents and returns the handle of the nearest
            // UiDialog that is open, or null if there is none.
            var check = go.transform;
            while (check != null)
            {
                var dialog = check.GetComponent<UiDialog>();
                if (dialog != null)
                {
                    var entity = _modalList.Find(m => m.Handle.Dialog == dialog);
                    if (entity != null)
                    {
                        return entity.Handle;
                    }
                }
                check = check.transform.parent;
            }
            return null;
        }

        public void ShowBlock(bool isForce = false)
        {
            // After a forced show, unforced Show and Hide calls do nothing until a forced
            // HideBlock clears the lock.
            if (_blockForced && !isForce)
            {
                return;
            }
            if (isForce)
            {
                _blockForced = true;
            }
            GuiBlockRoot.SetActive(true);
        }

        public void HideBlock(bool isForce = false)
        {
            if (_blockForced && !isForce)
            {
                return;
            }
            _blockForced = false;
            GuiBlockRoot.SetActive(false);
        }

        public string GetDialogName(Type type)
        {
            // ShowModalRoot and GetModalHandle look up this name. A leading If is stripped, so
            // IfWaitDialog gives WaitDialog.
            var name = type.Name;
            if (name.StartsWith("If"))
            {
                return name.Substring(2);
            }
            else
            {
                return name;
            }
        }

        public T GetAlreadyOpenDialog<T>()
            where T : UiDialog
        {
            // Returns the first open dialog, in opening order, that carries a component of type T,
            // or null if none does.
            foreach (var eachModal in _modalList)
            {
                var dialog = eachModal.Handle.Dialog.GetComponent<T>();
                if (dialog != null)
                {
                    return dialog;
                }
            }
            return null;
        }

        public void ShowFps(bool isShow)
        {
            // FindChildDeep searches below the Hud root. Nothing happens when no FpsDisplay object
            // exists.
            var root = TransformExt.FindChildDeep(GuiHudRoot.transform, "FpsDisplay");
            if (root != null)
            {
                root.gameObject.SetActive(isShow);
            }
        }

        public void ShowMemory(bool isShow)
        {
            var root = TransformExt.FindChildDeep(GuiHudRoot.transform, "MemoryDisplay");
            if (root != null)
            {
                root.gameObject.SetActive(isShow);
            }
        }

        public static void ShowWaitDialog(bool isDelayed = false)
        {
            // Nothing is shown here; AdjustWaitDialog reads the counts later. Each call should be
            // matched by a HideWaitDialog with the same isDelayed value.
            if (isDelayed)
            {
                if (waitDialogDelayedShowCount == 0)
                {
                    // The timer starts only with the first delayed request, so later overlapping
                    // requests don't restart it.
                    waitDialogDelayedShowTime = Time.time;
                }
                waitDialogDelayedShowCount += 1;
            }
            else
            {
                waitDialogShowCount += 1;
            }
        }

        public static void HideWaitDialog(bool isDelayed = false)
        {
            if (isDelayed)
            {
                // Extra hides log an error and leave the count negative, so later shows must bring
                // it back above zero before the dialog can appear.
                waitDialogDelayedShowCount -= 1;
                if (waitDialogDelayedShowCount < 0)
                {
                    Debug.LogError("waitDialogDelayedShowCount < 0");
                }
            }
            else
            {
                waitDialogShowCount -= 1;
                if (waitDialogShowCount < 0)
                {
                    Debug.LogError("waitDialogShowCount < 0");
                }
            }
        }

        /// <summary>
        /// Returns the open entry whose dialog is an IfWaitDialog, or null.
        /// </summary>
        ModalEntity FindWaitDialogEntity()
        {
            for (int i = 0; i < _modalList.Count; ++i)
            {
                if (_modalList[i].Handle.Dialog is IfWaitDialog)
                {
                    return _modalList[i];
                }
            }
            return null;
        }

        public void AdjustWaitDialog()
        {
            // Visible while any immediate request is open, or once delayed requests have been open
            // for more than 1.5 seconds. For example, a delayed request at time 10 shows the
            // dialog after 11.5.
            var visible = waitDialogShowCount > 0 ||
                (waitDialogDelayedShowCount > 0 && (Time.time - waitDialogDelayedShowTime) > 1.5f);
            if (visible)
            {
                var entity = FindWaitDialogEntity();
                if (entity == null)
                {
                    // Opened without animation or sound, and with CurtainIgnore, so the curtain
                    // stays below the dialog underneath it.
                    ShowModalPrefab("Prefab/Ui/Common/WaitDialog", ModalOption.CurtainIgnore | ModalOption.NoShowEffect | ModalOption.NoSoundEffect);
                }
            }
            else
            {
                var entity = FindWaitDialogEntity();
                if (entity != null)
                {
                    // Closed through the dialog's own Hide, with no return value.
                    entity.Handle.Dialog.Hide(null);
                }
            }
        }

        public void AdjustUiFx(Transform tf, int sortingOrderDelta = 0)
        {
            // Alchemy Dialog 에 붙어있는 파티클이 장비에 의해 가려지는 문제가 있어 UI 들 한테 서로 붙는 Renderer 들에게
            // UI 의 그 위치를 전달 할 수 있도록 강제함..
            var canvas = tf.GetComponentInParent<Canvas>();
            if (canvas)
            {
                // Every Renderer under tf, tf itself included, takes the parent canvas's sorting
                // layer and order plus the delta. Nothing happens outside a canvas.
                var renderers = Domain.ListPool<Renderer>.Get();
                tf.GetComponentsInChildren(renderers);
                for (int i = 0; i < renderers.Count; ++i)
                {
                    var renderer = renderers[i];
                    renderer.sortingLayerID = canvas.sortingLayerID;
                    renderer.sortingOrder = canvas.sortingOrder + sortingOrderDelta;
                }
                // The pooled list is handed back after use.
                Domain.ListPool<Renderer>.Release(renderers);
            }
        }

        /// <summary>
        /// Parks every open dialog, deactivated, under a new holder. The open list is then emptied,
        /// so the curtain fades out.
        /// </summary>
        public void MoveAllDialogToHidden()
        {
            var holder = new GameObject("HiddenDialog");
            holder.transform.SetParent(GuiCanvas.transform);
            var rt = holder.AddComponent<RectTransform>();
            // Anchors from 0 to 1 with a zero size delta stretch the holder over the whole canvas.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition3D = Vector3.zero;
            rt.sizeDelta = Vector2.zero;

            // The dialogs aren't closed: OnHide, Hidden callbacks and sounds are skipped, and the
            // handles are left unchanged.
            foreach (var entity in _modalList)
            {
                entity.Handle.Dialog.transform.SetParent(holder.transform);
                entity.Handle.Dialog.gameObject.SetActive(false);
                _hiddenDialogList.Add(entity);
            }
            _modalList.Clear();
            AdjustCurtain();
        }

        public void RestoreAllHiddenDialog()
        {
            // SetParent appends each dialog as the last child, so the parked order is kept above
            // any dialogs opened meanwhile.
            foreach (var entity in _hiddenDialogList)
            {
                entity.Handle.Dialog.transform.SetParent(GuiDialogRoot.transform);
                entity.Handle.Dialog.gameObject.SetActive(true);
                _modalList.Add(entity);
            }
            _hiddenDialogList.Clear();
            // This requires a prior MoveAllDialogToHidden, because the holder it created is found
            // by name here and destroyed.
            var trf = GuiCanvas.transform.Find("HiddenDialog");
            UnityEngine.Object.Destroy(trf.gameObject);
            AdjustCurtain();
        }
    }
}
