/*
 * Two string helpers: one keeps only the text before the first "<br />", and the other joins a
 * sequence with a separator (", " by default).
 */
using System.Collections.Generic;
using System.Linq;

namespace ResourceManagement.Extensions
{
    public static class Extensions
    {
        public static string StripHtmlCharsFromString(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            // Everything from the first marker on is dropped, so "Bed 4<br />x<br />y" becomes
            // "Bed 4"; null or empty input comes back unchanged.
            if (input.Contains("<br />")) // it's got some Html characters to be purged in it

                return input.Substring(0, input.IndexOf("<br />"));

            return input;
        }

        public static string AsJoin(this IEnumerable<string> source, string separator = ", ")
        {
            if (source == null) return "";
            if (!source.Any()) return "";

            return string.Join(separator, source);
        }
    }
}
