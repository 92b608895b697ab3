using Domain;
using UnityEngine;
using UnityEngine.UI;

namespace Mivorio
{
    /// <summary>
    /// Sits beside a UI Text and shows what is set through Text translated: a "#sb(Key)" tag is
    /// replaced by the key's string in the current language, and text without a tag is shown as
    /// it is.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextLocalizer : MonoBehaviour
    {
        /// <summary>
        /// Stands in translated text for the player's nickname.
        /// </summary>
        private const string NicknameTag = "#nickname";

        private Text _textUi;
        private string _text;

        public Text TextUi
        {
            get
            {
                if (_textUi == null)
                {
                    _textUi = GetComponent<Text>();
                }
                return _textUi;
            }
        }

        /// <summary>
        /// Gives back the untranslated text last set.
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                TextUi.text = StringBag.Instance.Translate(value);
            }
        }

        public static string ReplaceNicknameTag(string text)
        {
            return text.Replace(NicknameTag, G.UserContext.User.UserName);
        }
    }
}
