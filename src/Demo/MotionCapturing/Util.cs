/*
 * Helpers for showing enums in the UI: names become readable labels in the same order
 * GetEnumValues returns, so a list index maps back to its value, alongside a set-difference
 * shortcut and linear interpolation.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace Syvidor.Demo.MotionCapturing
{
    public static class Util
    {
        public static string Humanize(this string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length < 2)
                return text;

            var builder = new StringBuilder();
            builder.Append(text.First());
            for (int i = 1; i < text.Length; ++i)
            {
                bool prevIsLower = char.IsLower(text[i - 1]);
                char curr = text[i];
                bool isUpper = char.IsUpper(curr);

                // A space and lowercase letter go in only at a lower-to-upper step, so
                // "GamepadButton" becomes "Gamepad button" while a run of capitals stays joined.
                if (prevIsLower && isUpper)
                {
                    builder.Append(' ');
                    builder.Append(char.ToLowerInvariant(curr));
                }
                else
                    builder.Append(curr);
            }
            return builder.ToString();
        }
        public static string[] GetHumanizedEnumValues<TEnum>()
            => GetHumanizedEnumValues(GetEnumValues<TEnum>());
        public static string[] GetHumanizedEnumValues<TEnum>(this IEnumerable<TEnum> values)
            => values.Select(v => Enum.GetName(typeof(TEnum), v)).Select(Humanize).ToArray();
        public static TEnum[] GetEnumValues<TEnum>() => ((TEnum[])Enum.GetValues(typeof(TEnum)));
        public static IEnumerable<TObject> Except<TObject>(this IEnumerable<TObject> elements, params TObject[] values) => Enumerable.Except(elements, values);
        /// <summary>
        /// Not clamped: Lerp(0, 10, 0.25) is 2.5, and t above 1 extrapolates past b.
        /// </summary>
        public static float Lerp(float a, float b, float t) => a + t * (b - a);
    }
}
