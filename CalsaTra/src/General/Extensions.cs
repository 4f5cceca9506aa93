using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using CalsaTra.Resources;

namespace CalsaTra.General
{
    public static class Extensions
    {
        /// <summary>
        /// Tries to get the translation from the Texts resource manager that is better suited for phrases containing
        /// newline characters. If the translation is found, it is returned; otherwise, the original text is returned.
        /// </summary>
        /// <param name="text">From what text to find a translation</param>
        /// <returns>Translated text</returns>
        public static string TryFindTranslation(this string text) =>
            Texts.ResourceManager.GetString(text) ?? text;

        /// <summary>
        /// Masks all but the first two characters and the last one; null stays null. Example:
        /// "password" (8 characters) becomes "pa*****d".
        /// </summary>
        public static string Mask(this string sensitiveString)
        {
            if (sensitiveString == null)
                return null;

            return sensitiveString.Length switch
            {
                0 => string.Empty,
                1 => "*",
                2 => $"{sensitiveString[0]}*",
                3 => $"{sensitiveString[0]}*{sensitiveString[2]}",
                _ => sensitiveString
                        .Remove(2, sensitiveString.Length - 3)
                        .Insert(2, new string('*', sensitiveString.Length - 3))
            };
        }

        /// <summary>
        /// Calculates search score for a source string and search query
        /// </summary>
        /// <param name="source">Source string</param>
        /// <param name="value">Search query</param>
        /// <returns>The search score</returns>
        public static int SearchScore(this string source, string value)
        {
            // Case and accents are ignored under the current culture, so "e" finds "É".
            int position = CultureInfo.CurrentCulture.CompareInfo.IndexOf(source, value,
                CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace);

            // A score of 0 means no match, 2 a match at a word start, and 1 a match inside a word.
            if (position < 0)
                return 0;

            //first word
            if (position == 0)
                return 2;

            // beginning of an other word
            if (char.IsPunctuation(source, position - 1) || char.IsWhiteSpace(source, position - 1))
                return 2;

            //strings is included but not from the first word
            return 1;
        }


        /// <summary>
        /// Checks if the source string contains searched query considering the culture accents and special symbols
        /// </summary>
        /// <param name="source">Source string</param>
        /// <param name="value">Search query</param>
        /// <returns>True - if the string contains search query, otherwise - false</returns>
        public static bool ContainsAccentInsensitive(this string source, string value)
            => SearchScore(source, value) > 0;
        
        /// <summary>
        /// Gets the short name for the expression as string
        /// Modified from: https://stackoverflow.com/questions/3722562/net-equivalent-to-nameof-for-methods/14366808#14366808
        /// </summary>
        /// <param name="description">The expression</param>
        /// <returns>Short name as string</returns>
        public static string GetTextsPhraseCode(this Expression<Func<string>> description)
        {
            // A property or method expression gives its member name; anything else gives the
            // expression's Name, or "NULL" if the expression is null.
            return description?.Body switch
            {
                MemberExpression me => me.Member.Name,
                MethodCallExpression mce => mce.Method.Name,
                _ => description?.Name ?? "NULL"
            };
        }

        public static string CompileWithParams(this Expression<Func<string>> expression, object[] args)
        {
            // Null or empty args skip string.Format, so a text containing braces is returned as it
            // is.
            if (args is not { Length: > 0 })
                return expression.Compile().Invoke();

            return string.Format(expression.Compile().Invoke(), args);
        }
    }
}
