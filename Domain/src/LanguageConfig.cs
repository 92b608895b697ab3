/*
 * Picks a default UI language from a country code, given either as the enum or as its name in a
 * string. The string form resolves to the enum first, then uses the same switch, so both paths
 * always agree.
 */
using System;
using System.Linq;

namespace Domain
{
    public static class LanguageConfig
    {
        /// <summary>
        /// A static slot for the active language, declared here with no logic attached.
        /// </summary>
        public static Language Current;

        /// <summary>
        /// Maps a country code to a default language through fixed case groups. Any country not
        /// listed falls to English.
        /// </summary>
        public static Language GetDefaultLanguage(this IsoContryCode cc)
        {
            switch (cc)
            {
                // Korean
                case IsoContryCode.KP:
                case IsoContryCode.KR:
                    return Language.Korean;
                // Spanish
                case IsoContryCode.AR:
                case IsoContryCode.BO:
                case IsoContryCode.CL:
                case IsoContryCode.CO:
                case IsoContryCode.CU:
                case IsoContryCode.DO:
                case IsoContryCode.EC:
                case IsoContryCode.SV:
                case IsoContryCode.GQ:
                case IsoContryCode.GT:
                case IsoContryCode.GY:
                case IsoContryCode.HT:
                case IsoContryCode.HN:
                case IsoContryCode.MX:
                case IsoContryCode.NI:
                case IsoContryCode.PA:
                case IsoContryCode.PY:
                case IsoContryCode.PE:
                case IsoContryCode.PR:
                case IsoContryCode.ES:
                case IsoContryCode.UY:
                case IsoContryCode.VE:
                    return Language.Spanish;
                // French
                case IsoContryCode.FR:
                    return Language.French;
                // Italian
                case IsoContryCode.IT:
                    return Language.Italian;
                // Portuguese
                case IsoContryCode.AO:
                case IsoContryCode.BR:
                case IsoContryCode.CV:
                case IsoContryCode.MZ:
                case IsoContryCode.PT:
                case IsoContryCode.GW:
                case IsoContryCode.TL:
                case IsoContryCode.ST:
                    return Language.Portuguese;
                // Turkish
                case IsoContryCode.CY:
                case IsoContryCode.TR:
                    return Language.Turkish;
                // Indonesian
                case IsoContryCode.ID:
                    return Language.Indonesian;
                // Russian
                case IsoContryCode.BY:
                case IsoContryCode.KZ:
                case IsoContryCode.KG:
                case IsoContryCode.RU:
                    return Language.Russian;
                // ChineseTraditional
                case IsoContryCode.TW:
                    return Language.ChineseTraditional;
                // ChineseSimplified
                case IsoContryCode.CN:
                    return Language.ChineseSimplified;
                // Japanese
                case IsoContryCode.JP:
                    return Language.Japanese;
                // English
                default:
                    return Language.English;
            }
        }

        /// <summary>
        /// Compares the text with every enum name, ignoring case, and takes the first match. For
        /// example, "kr" resolves to KR and then Korean. Text with no match yields
        /// default(IsoContryCode), the enum's zero value. The switch then maps that value like any
        /// other code. Each call rescans every enum value.
        /// </summary>
        public static Language GetDefaultLanguage(this string cc)
        {
            return GetDefaultLanguage(
                Enum.GetValues(typeof(IsoContryCode))
                    .OfType<IsoContryCode>()
                    .Where(v => string.Compare(v.ToString(), cc, StringComparison.OrdinalIgnoreCase) == 0)
                    .FirstOrDefault());
        }
    }
}
