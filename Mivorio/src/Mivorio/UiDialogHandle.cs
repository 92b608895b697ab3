using System;
using System.Collections;

namespace Mivorio
{
    /// <summary>
    /// What a ShowModal call gives back: the shown dialog, whether it is still up, and once it is
    /// hidden, the value it was hidden with. A handle made with no dialog is never visible, so
    /// waiting on it ends at once.
    /// </summary>
    public class UiDialogHandle
    {
        public UiDialog Dialog { get; set; }
        public bool Visible { get; set; }
        public object ReturnValue { get; set; }

        /// <summary>
        /// Raised by UiManager when the dialog is hidden, with the dialog and its return value.
        /// A plain delegate field, because UiManager invokes it.
        /// </summary>
        public Action<UiDialog, object> Hidden;

        /// <summary>
        /// Yielded in a coroutine, it waits until the dialog is hidden; ReturnValue is set by then.
        /// </summary>
        public IEnumerator WaitForHide()
        {
            while (Visible)
            {
                yield return null;
            }
        }
    }
}
