/*
 * Adds Translate extension methods that pass enums and strings to StringBag.Instance. A string
 * with no "#sb(" marker is taken as a bare key and wrapped into one first. RsTranslate turns #rs
 * markers into #sb markers before translating.
 */
using System;

namespace Domain
{
    /// <summary>
    /// 문자열을 사용하기 위한 헬퍼 클래스입니다.
    /// </summary>
    public static class StringBagHelper
    {
        public static string Translate(this Enum e)
        {
            return StringBag.Instance.Translate(e);
        }

        public static string Translate(this string s)
        {
            // Example: "Shop.Name".Translate() looks up "#sb(Shop.Name)"; a key found in neither
            // table gives None.
            return StringBag.Instance.Translate((s.Contains("#sb(") == false ? $"#sb({s})" : s));
        }

        public static string Translate(this string s, object arg0)
        {
            return StringBag.Instance.TranslateFormat((s.Contains("#sb(") == false ? $"#sb({s})" : s), arg0);
        }

        public static string Translate(this string s, object arg0, object arg1)
        {
            return StringBag.Instance.TranslateFormat((s.Contains("#sb(") == false ? $"#sb({s})" : s), arg0, arg1);
        }

        public static string Translate(this string s, object arg0, object arg1, object arg2)
        {
            return StringBag.Instance.TranslateFormat((s.Contains("#sb(") == false ? $"#sb({s})" : s), arg0, arg1, arg2);
        }

        public static bool IsReservedString(this string s)
        {
            return s.Contains("#rs(");
        }

        public static string RsTranslate(this string s)
        {
            // Every "#rs" is rewritten, but only the first resulting marker gets translated.
            s = s.Replace("#rs", "#sb");
            return StringBag.Instance.Translate(s);
        }
    }
}
