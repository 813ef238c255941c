/*
 * Text helpers for display and input checks: centering text without accents, digit filtering and
 * numeric tests, sentence casing, EAN-13 validation, and an iOS-only swap of day and month.
 */
using Xamarin.Forms;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ElreTo.Utils.Extensions
{
    static class StringExtensions
    {
        internal static string PadBoth(this string str, int length)
        {
            if (length < 0)
                return str;

            str = RemoveAccents(str);

            // Example: "abc" at length 8 gives spaces 5 and padLeft 5, so the result is "  abc   "
            // and the odd space goes right. Text longer than length comes back whole, not cut.
            int spaces = length - str.Length;
            int padLeft = (spaces / 2) + str.Length;
            return str.PadLeft(padLeft).PadRight(length);
        }

        internal static bool IsNumber(this string str)
        {
            // Parses in the current culture, so a sign and surrounding spaces pass, while decimals
            // and values beyond long range fail.
            return long.TryParse(str, out _);
        }

        internal static string ToNumbers(this string str)
        {
            return new string(str.Where(c => Char.IsDigit(c)).ToArray());
        }

        internal static string ToSentenceCase(this string str)
        {
            return str.Length > 1
                ? str.First().ToString().ToUpper() + String.Join("", str.ToLower().Skip(1))
                : str.ToUpper();
        }

        /// <summary>
        /// Treze dígitos cujo último é o dígito verificador do EAN-13 (pesos 1 e 3 alternados).
        /// </summary>
        internal static bool IsEan13(this string str)
        {
            if (str == null || str.Length != 13 || !str.All(char.IsDigit))
                return false;

            int soma = 0;
            for (int i = 0; i < 12; i++)
                soma += (str[i] - '0') * (i % 2 == 0 ? 1 : 3);

            // Example: 400638133393 weighs to 89, and (10 - 9) % 10 = 1, so 4006381333931 passes.
            // The outer % 10 maps a sum ending in 0 to check digit 0.
            return (10 - soma % 10) % 10 == str[12] - '0';
        }

        public static string AdjustToDate(this string date)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                //31/12/2017
                date = date.Substring(3, 2) + "/" + date.Substring(0, 2) + "/" + date.Substring(6, 4); 
            }
            return date;
        }

        public static string RemoveAccents(this string text)
        {
            if (text == null || text.Length == 0)
                return text;

            // FormD splits é into e plus a non-spacing mark, and the loop drops the mark.
            var normalizedString = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();

            foreach (var c in normalizedString)
            {
                var unicodeCategory = CharUnicodeInfo.GetUnicodeCategory(c);
                if (unicodeCategory != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
