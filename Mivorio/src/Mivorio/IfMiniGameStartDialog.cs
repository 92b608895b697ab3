/*
 * Shows the introduction for the mini game in the current MiniGameContext: its name, title and
 * body from MiniGameData, plus an adviser created from AdviserPath. The start button starts at
 * zero scale and grows to full size only when the adviser's start animation, given a 1-second
 * argument, calls back. Pressing it hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Domain;

namespace Mivorio
{
    public class IfMiniGameStartDialog : UiDialog
    {
        Button _close;
        TextLocalizer _name;
        TextLocalizer _title;
        TextLocalizer _body;
        Transform _adviser;

        MainContext.MiniGameContext MiniGameContext { get { return G.MainContext.CurrentMiniGameContext; } }

        MiniGameData MiniGameData { get { return MiniGameData.Table.TryGet(MiniGameContext.DataId); } }

        public override void OnShow(object param)
        {
            base.OnShow(param);

            MiniGameData miniGameData = MiniGameData.Table.TryGet(MiniGameContext.DataId);

            // The field named _close holds the start button, which is only reachable once the
            // adviser callback has scaled it up.
            _close = transform.FindChildDeep("StartButton").GetComponent<Button>();
            _close.onClick.AddListener(OnStartButtonClick);

            _close.transform.localScale = Vector3.zero;

            _name = transform.FindChildDeep("Name").GetComponent<TextLocalizer>();
            _name.Text = miniGameData.Name;

            _title = transform.FindChildDeep("Title").GetComponent<TextLocalizer>();
            _title.Text = miniGameData.Title;

            _body = transform.FindChildDeep("Body").GetComponent<TextLocalizer>();
            _body.Text = miniGameData.Body;

            _adviser = transform.FindChildDeep("Adviser");

            // The MiniGameData property and the local copy above read the same table entry for the
            // context's DataId.
            GameObject adviser = G.ResourceManager.Instantiate(MiniGameData.AdviserPath, _adviser);
            adviser.GetComponent<IfMiniGameAdviser>().PlayStartAnimation(1.0f, () => {
                _close.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutCubic);
                });
        }

        void OnStartButtonClick()
        {
            Hide(true);
        }
    }
}
