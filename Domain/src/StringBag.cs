/*
 * Turns text marked with #sb(key) into localized text by looking the key up first in
 * GameStringData and then in GameClientStringData. GetKey extracts the first marker's key,
 * GetString chooses the column for the language, and ApplyValue swaps the marker for the result.
 * TranslateFormat also translates each argument before string.Format. Calls that take no language
 * use LanguageConfig.Current, and the shared Instance serves the extension methods.
 */
using System;
using System.Linq;
using PelvarelLib.GameData;

namespace Domain
{
    /// <summary>
    /// 다국어 문자열 테이블인 <see cref="GameStringData"/> 테이블과 <see cref="GameClientStringData"/> 테이블에서 문자열을 가져옵니다.  
    /// </summary>
    public class StringBag
    {
        /// <summary>
        /// A single shared instance; the StringBagHelper extension methods all go through it.
        /// </summary>
        public static StringBag Instance = new StringBag();
        /// <summary>
        /// Returned by GetString when the key is in neither table, so missing keys show up as this
        /// text rather than as an empty string.
        /// </summary>
        public static string None = "None";

        /// <summary>
        /// Replaces every copy of the marker for this one code, so "#sb(A) and #sb(A)" gets both
        /// replaced, while markers with other codes stay as they are.
        /// </summary>
        private string ApplyValue(string src, string code, string value)
        {
            return src.Replace($"#sb({code})", value);
        }

        /// <summary>
        /// If the key is found in GameStringData, that row decides the result even when its column
        /// for the language is empty: the client table and English are not tried. A null table is
        /// skipped, and a key in neither table gives None.
        /// </summary>
        public string GetString(string key, Language language)
        {
            if (GameStringData.Table != null)
            {
                var data = GameStringData.Table.TryGet(key);
                if (data != null)
                {
                    var str = "";
                    switch (language)
                    {
                        case Language.English:
                            str = data.English; break;
                        case Language.Korean:
                            str = data.Korean; break;
                        case Language.Spanish:
                            str = data.Spanish; break;
                        case Language.French:
                            str = data.French; break;
                        case Language.Italian:
                            str = data.Italian; break;
                        case Language.Portuguese:
                            str = data.Portuguese; break;
                        case Language.Turkish:
                            str = data.Turkish; break;
                        case Language.Indonesian:
                            str = data.Indonesian; break;
                        case Language.Russian:
                            str = data.Russian; break;
                        case Language.ChineseSimplified:
                            str = data.ChineseSimplified; break;
                        case Language.ChineseTraditional:
                            str = data.ChineseTraditional; break;
                        case Language.Japanese:
                            str = data.Japanese; break;
                        // Languages without their own case fall back to the English column.
                        default:
                            str = data.English; break;
                    }

                    // A missing translation gives an empty string rather than the English text.
                    if (str == null)
                        return string.Empty;

                    // Table text stores line breaks as a backslash followed by n, two characters;
                    // this turns each pair into a real newline.
                    return str.Replace("\\n", "\n");
                }
            }

            // Reached only when the server table is null or does not have the key.
            if (GameClientStringData.Table != null)
            {
                var data = GameClientStringData.Table.TryGet(key);
                if (data != null)
                {
                    var str = "";
                    switch (language)
                    {
                        case Language.English:
                            str = data.English; break;
                        case Language.Korean:
                            str = data.Korean; break;
                        case Language.Spanish:
                            str = data.Spanish; break;
                        case Language.French:
                            str = data.French; break;
                        case Language.Italian:
                            str = data.Italian; break;
                        case Language.Portuguese:
                            str = data.Portuguese; break;
                        case Language.Turkish:
                            str = data.Turkish; break;
                        case Language.Indonesian:
                            str = data.Indonesian; break;
                        case Language.Russian:
                            str = data.Russian; break;
                        case Language.ChineseSimplified:
                            str = data.ChineseSimplified; break;
                        case Language.ChineseTraditional:
                            str = data.ChineseTraditional; break;
                        case Language.Japanese:
                            str = data.Japanese; break;
                        default:
                            str = data.English; break;
                    }

                    if (str == null)
                        return string.Empty;

                    return str.Replace("\\n", "\n");
                }
            }

            return StringBag.None;
        }

        /// <summary>
        /// Returns the text between the first "#sb(" and the next ")", or an empty string. Example:
        /// in "Title: #sb(Shop.Name)!" the marker starts at 7 and ")" is at 20, so Substring(11, 9)
        /// gives "Shop.Name".
        /// </summary>
        public string GetKey(string str)
        {
            // "#sb()" is exactly 5 characters, so this guard turns away any string of that length
            // or less; the shortest string accepted is "#sb(x)".
            if (string.IsNullOrEmpty(str) == false && str.Length > 5)
            {
                int indexBegin;
                int indexEnd = -1;
                indexBegin = str.IndexOf("#sb(");
                if (indexBegin > -1)
                {
                    // The search for ")" starts at the marker, so a parenthesis earlier in the
                    // text is ignored; with no closing one, indexEnd stays -1 and the key is
                    // empty.
                    indexEnd = str.IndexOf(")", indexBegin);
                }
                if (indexEnd > -1)
                {
                    return str.Substring(indexBegin + 4, indexEnd - (indexBegin + 4));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the key as "TypeName.Value"; when the enum type itself is named T, the name of
        /// its enclosing type is used, so value Bar of a nested Foo.T gives "#sb(Foo.Bar)".
        /// </summary>
        public string Translate(Enum e)
        {
            var type = e.GetType().Name == "T" ? e.GetType().DeclaringType : e.GetType();
            return Translate($"#sb({type.Name}.{e.ToString()})");
        }

        /// <summary>
        /// Only the first marker is translated and any later ones are left as they are; text with
        /// no marker comes back unchanged.
        /// </summary>
        public string Translate(string str)
        {
            var key = GetKey(str);
            if (string.IsNullOrEmpty(key) == false)
            {
                var corestr = GetString(key, LanguageConfig.Current);
                return ApplyValue(str, key, corestr);
            }
            return str;
        }

        public string Translate(string str, Language language)
        {
            var key = GetKey(str);
            if (string.IsNullOrEmpty(key) == false)
            {
                var core = GetString(key, language);
                return ApplyValue(str, key, core);
            }
            return str;
        }

        /// <summary>
        /// Each argument is turned to text with ToString and passed through Translate, so an
        /// argument carrying a marker is localized and plain values pass through. Example: if the
        /// key's text is "Got {0}" and the argument is 5, the result is "Got 5"; string.Format
        /// throws FormatException if the text uses a placeholder index with no argument.
        /// </summary>
        public string TranslateFormat(string format, params object[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == null)
                {
                    // Null arguments are replaced in place; when the caller passes its own array,
                    // this changes that array.
                    args[i] = string.Empty;
                }
            }

            var key = GetKey(format);
            var translatedArgs = args.Select(a => Translate(a.ToString())).ToArray();
            return string.Format(string.IsNullOrEmpty(key) ?
                format :
                ApplyValue(format, key, GetString(key, LanguageConfig.Current)), translatedArgs);
        }

        /// <summary>
        /// Does the same as the params version for a fixed number of arguments, with no array.
        /// </summary>
        public string TranslateFormat(string format, object arg0)
        {
            if (arg0 == null)
            {
                arg0 = string.Empty;
            }
            var key = GetKey(format);
            return string.Format(string.IsNullOrEmpty(key) ?
                format :
                ApplyValue(format, key, GetString(key, LanguageConfig.Current)), Translate(arg0.ToString()));
        }

        public string TranslateFormat(string format, object arg0, object arg1)
        {
            if (arg0 == null)
            {
                arg0 = string.Empty;
            }
            if (arg1 == null)
            {
                arg1 = string.Empty;
            }
            var key = GetKey(format);
            return string.Format(string.IsNullOrEmpty(key) ?
                format :
                ApplyValue(format, key, GetString(key, LanguageConfig.Current)), Translate(arg0.ToString()), Translate(arg1.ToString()));
        }

        public string TranslateFormat(string format, object arg0, object arg1, object arg2)
        {
            if (arg0 == null)
            {
                arg0 = string.Empty;
            }
            if (arg1 == null)
            {
                arg1 = string.Empty;
            }
            if (arg2 == null)
            {
                arg2 = string.Empty;
            }
            var key = GetKey(format);
            return string.Format(string.IsNullOrEmpty(key) ?
                format :
                ApplyValue(format, key, GetString(key, LanguageConfig.Current)), Translate(arg0.ToString()), Translate(arg1.ToString()), Translate(arg2.ToString()));
        }
    }
}
