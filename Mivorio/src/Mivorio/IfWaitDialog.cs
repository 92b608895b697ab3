namespace Mivorio
{
    /// <summary>
    /// The "Prefab/Ui/Common/WaitDialog" dialog that UiManager.AdjustWaitDialog shows while a
    /// wait is counted and hides when the count drops to zero. Only the counter closes it.
    /// </summary>
    public class IfWaitDialog : UiDialog
    {
        public override bool IsHidableByEscapeInput
        {
            get { return false; }
        }
    }
}
