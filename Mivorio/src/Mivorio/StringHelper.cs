/*
 * Formats values for display. Big integers become a four-digit abbreviation with a unit suffix.
 * Time spans show their two largest units, with unit names localized through StringBagHelper.
 * Asset paths are cut down to Resources-relative form, and text is checked for surrogate or symbol
 * characters. The time span overloads chain together: the public one picks the leading unit, the
 * six-argument one decides whether a zero smaller unit is dropped, and the others build the
 * string.
 */
using Domain;
using System;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;

namespace Mivorio
{
    public static class StringHelper
    {
        public static string ConvertUnitNumberToString(this BigInteger value)
        {
            // Anything below 1000, negatives included, is printed in full with no suffix.
            if (value < 1000)
            {
                return value.ToString();
            }
            var valueString = value.ToString();
            var valueStringLength = valueString.Length;
            // power counts the groups of three digits after the leading group, and mod is the
            // number of digits before the decimal point. For example, 1234567 has 7 digits, so
            // power is 2 and mod is 1, giving 1.234M.
            var power = valueStringLength / 3;
            var mod = valueStringLength % 3;
            // A length divisible by three means the leading group is full. For example, 123456
            // gives power 1 and mod 3, so the result is 123.4K.
            if (mod == 0)
            {
                power--;
                mod = 3;
            }
            // Values reaching here have at least four digits, so the first four always exist.
            // Digits beyond them are dropped, not rounded.
            var fractionString = valueString.Substring(0, 4);
            var tailString = fractionString.Insert(mod, ".");
            return string.Format("{0}{1}", tailString, GetUnitGradeString(power));
        }

        private static string GetUnitGradeString(int grade)
        {
            if (grade == 1)
            {
                return "K";
            }
            if (grade == 2)
            {
                return "M";
            }
            if (grade == 3)
            {
                return "B";
            }
            if (grade == 4)
            {
                return "T";
            }
            // Grades above 4 become two letters counted from grade 5. Grade 5 gives "aa", 6 gives
            // "ab" and 31 gives "ba".
            grade -= 5;

            return string.Format("{0}{1}", (char)('a' + grade / 26), (char)('a' + grade % 26));
        }

        // LoadAsset 에서 발생되는 Asset 에서 Resource 경로로 변환
        public static string ConvertAssetPathToResourcePath(string path)
        {
            var index = path.IndexOf("Resources");
            if (index >= 0)
            {
                // Adding 10 skips the folder name and the separator after it, and the length stops
                // at the last dot. For example, "Assets/Resources/Ui/Icon.png" gives begin 17 and
                // length 7, so the result is "Ui/Icon".
                var begin = index + 10;
                int length = path.LastIndexOf(".") - begin;
                path = path.Substring(begin, length);
            }
            return path;
        }

        public static string ConvertTimeSpanToString(this TimeSpan timeSpan, bool isSimple = true, bool isShowZero = false, bool isFixDigit = false)
        {
            StringBuilder builder = new StringBuilder();
            // A negative span is flipped and prefixed with a minus, so all unit values below are
            // non-negative.
            if (timeSpan.Ticks < 0)
            {
                timeSpan = timeSpan.Negate();
                builder.Append("-");
            }

            // Only the largest nonzero unit and the next smaller one are shown. For example, 1 day
            // 3 hours 20 minutes shows only days and hours.
            if (timeSpan.Days != 0)
            {
                builder.Append(ConvertTimeSpanToString(timeSpan.Days, isSimple ? "TimeD" : "TimeDay",
                    timeSpan.Hours, isSimple ? "TimeH" : "TimeHour", isShowZero, isFixDigit));
            }
            else if (timeSpan.Hours != 0)
            {
                builder.Append(ConvertTimeSpanToString(timeSpan.Hours, isSimple ? "TimeH" : "TimeHour",
                    timeSpan.Minutes, isSimple ? "TimeM" : "TimeMinute", isShowZero, isFixDigit));
            }
            else if (timeSpan.Minutes != 0)
            {
                builder.Append(ConvertTimeSpanToString(timeSpan.Minutes, isSimple ? "TimeM" : "TimeMinute",
                    timeSpan.Seconds, isSimple ? "TimeS" : "TimeSecond", isShowZero, isFixDigit));
            }
            else if (timeSpan.Seconds != 0)
            {
                // Seconds have no smaller unit, so isShowZero plays no part here.
                builder.Append(ConvertTimeSpanToString(timeSpan.Seconds, isSimple ? "TimeS" : "TimeSecond", isFixDigit));
            }
            else
            {
                // A span under one second shows tenths taken from the milliseconds. For example,
                // 450 ms gives "0.4" followed by the seconds unit.
                builder.Append(string.Format("{0}.{1}{2}", timeSpan.Seconds, timeSpan.Milliseconds /100, StringBagHelper.Translate(isSimple ? "TimeS" : "TimeSecond")));
            }

            return builder.ToString();
        }

        private static string ConvertTimeSpanToString(int v0, string unit0, int v1, string unit1, bool isShowZero, bool isFixDigit)
        {
            // When the smaller value is zero and isShowZero is false, the smaller unit is left
            // out. For example, 2 hours 0 minutes shows only the hours part.
            return (v1 == 0 && !isShowZero) ? ConvertTimeSpanToString(v0, unit0, isFixDigit) : ConvertTimeSpanToString(v0, unit0, v1, unit1, isFixDigit);
        }

        private static string ConvertTimeSpanToString(int v0, string unit0, int v1, string unit1, bool isFixDigit)
        {
            // With isFixDigit set, D2 pads each number to two digits, so 5 becomes "05".
            return string.Format(isFixDigit ? "{0:D2}{1} {2:D2}{3}" : "{0}{1} {2}{3}", v0, StringBagHelper.Translate(unit0), v1, StringBagHelper.Translate(unit1));
        }

        private static string ConvertTimeSpanToString(int v0, string unit0, bool isFixDigit)
        {
            return string.Format(isFixDigit ? "{0:D2}{1}" : "{0}{1}", v0, StringBagHelper.Translate(unit0));
        }

        public static bool CheckEmoji(string text)
        {
            int len = text.Length;
            // \p{Cs} matches surrogate code units, which encode characters outside the Basic
            // Multilingual Plane, such as most emoji.
            string stage2 = Regex.Replace(text, "\\p{Cs}", string.Empty);
            // Removes common symbol characters (arrows, miscellaneous symbols, dingbats and CJK
            // symbols) from the Basic Multilingual Plane.
            string stage3 = Regex.Replace(stage2, "[←-⇿]|[☀-⛿]|[✀-➿]|[\u3000-〿]", string.Empty);
            // Any removal in either stage shortens the text, so a changed length means one of
            // these characters was present.
            if (stage3.Length != len)
            {
                return true;
            }
            return false;
        }
    }
}
