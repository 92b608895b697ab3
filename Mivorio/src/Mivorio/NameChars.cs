using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mivorio
{
    /// <summary>
    /// The characters a nickname may hold: letters and digits of any script. Emoji, symbols,
    /// punctuation and spaces are not available.
    /// </summary>
    public class NameChars
    {
        public static readonly NameChars Instance = new NameChars();

        private HashSet<UnicodeCategory> _availableCategories;

        public void Initialize()
        {
            _availableCategories = new HashSet<UnicodeCategory>
            {
                UnicodeCategory.UppercaseLetter,
                UnicodeCategory.LowercaseLetter,
                UnicodeCategory.TitlecaseLetter,
                UnicodeCategory.ModifierLetter,
                UnicodeCategory.OtherLetter,
                UnicodeCategory.DecimalDigitNumber,
            };
        }

        /// <summary>
        /// The characters of name outside the available set, in order; empty when the whole name
        /// may be used.
        /// </summary>
        public IEnumerable<char> GetNotAvailableChars(string name)
        {
            return name.Where(c => !_availableCategories.Contains(char.GetUnicodeCategory(c)));
        }
    }
}
