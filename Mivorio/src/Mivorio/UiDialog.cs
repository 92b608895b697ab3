using UnityEngine;

namespace Mivorio
{
    /// <summary>
    /// Base of every modal dialog. UiManager shows it and calls OnShow; Hide hands it back to
    /// UiManager, which calls OnHide and gives the return value to the dialog's handle.
    /// </summary>
    public class UiDialog : MonoBehaviour
    {
        /// <summary>
        /// Whether the back key (Escape) closes the dialog when it is on top.
        /// </summary>
        public virtual bool IsHidableByEscapeInput
        {
            get { return true; }
        }

        /// <summary>
        /// The side of the screen the dialog opens from and closes to.
        /// </summary>
        public virtual UiDialogAnchor ShowAndHideAnchor
        {
            get { return UiDialogAnchor.Center; }
        }

        /// <summary>
        /// The anchored position the open effect starts from and the close effect ends at: the
        /// middle of the canvas edge or the canvas corner named by ShowAndHideAnchor, or zero for
        /// Center, so a centred dialog only scales.
        /// </summary>
        public Vector2 AnchorPosition
        {
            get
            {
                var halfSize = G.UiManager.GuiCanvasRect.size * 0.5f;
                switch (ShowAndHideAnchor)
                {
                    case UiDialogAnchor.Left:
                        return new Vector2(-halfSize.x, 0f);
                    case UiDialogAnchor.LeftTop:
                        return new Vector2(-halfSize.x, halfSize.y);
                    case UiDialogAnchor.LeftBottom:
                        return new Vector2(-halfSize.x, -halfSize.y);
                    case UiDialogAnchor.Right:
                        return new Vector2(halfSize.x, 0f);
                    case UiDialogAnchor.RightTop:
                        return new Vector2(halfSize.x, halfSize.y);
                    case UiDialogAnchor.RightBottom:
                        return new Vector2(halfSize.x, -halfSize.y);
                    default:
                        return Vector2.zero;
                }
            }
        }

        /// <summary>
        /// Called by UiManager once the dialog is on the stack, with the param given to ShowModal.
        /// </summary>
        public virtual void OnShow(object param)
        {
        }

        /// <summary>
        /// Called by UiManager after the dialog has left the stack, before the handle's Hidden.
        /// </summary>
        public virtual void OnHide()
        {
        }

        /// <summary>
        /// Closes the dialog; returnValue becomes the handle's ReturnValue.
        /// </summary>
        public virtual void Hide(object returnValue = null)
        {
            G.UiManager.HideModal(this, returnValue);
        }

        /// <summary>
        /// The back key on the top dialog. A dialog that refuses Escape ignores it.
        /// </summary>
        public void ProcessEscapeInput()
        {
            if (IsHidableByEscapeInput)
            {
                OnEscapeInput();
            }
        }

        /// <summary>
        /// Escape closes the dialog with no return value.
        /// </summary>
        protected virtual void OnEscapeInput()
        {
            Hide();
        }

        public void OnDialogCloseButtonClick()
        {
            Hide();
        }
    }
}
