/*
 * A language picker with one button per Domain.Language value; each button closes the dialog with
 * its language as the result, and showing the dialog gives the current language's button a
 * highlight sprite.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    public class IfLanguageDialog : UiDialog
    {
        void Awake() {
            transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(OnDialogCloseButtonClick);

            var content = transform.Find("Content");
            // Every enum value needs a child named after it with a Button suffix, or Find returns
            // null and the GetComponent call throws.
            foreach (Domain.Language lang in System.Enum.GetValues(typeof(Domain.Language))) {
                content.Find($"{lang}Button").GetComponent<Button>().onClick.AddListener(() => {
                    Hide(lang);
                });
            }
        }

        public override void OnShow(object param) {
            var langButtonImage = transform.Find($"Content/{G.Language}Button").GetComponent<Image>();
            // Only the current language's button sprite is swapped in; the other buttons keep the
            // sprites they already have.
            langButtonImage.sprite = G.ResourceManager.Load<Sprite>("Texture/Ui/Btn_Point");
        }
    }
}
