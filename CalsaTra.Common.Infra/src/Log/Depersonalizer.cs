/*
 * Masks personal details in log text using regexes with 100 ms match timeouts. Windows drive or
 * UNC file paths keep their file name but have their directory replaced by a hash. IPv4-like
 * sequences are replaced by a hash. A null message becomes "[]". Any exception during replacement,
 * such as a regex timeout, turns the whole message into its hash.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace CalsaTra.Common.Infra.Log
{
    public static class Depersonalizer
    {
        private static readonly Regex WindowsFilePathRegex = new Regex(
            @"(?:(?:[a-zA-Z]:[\\/]?)|(?:\\\\|//)[\w-.]+[\\/][\w-$]+)(?:[\\/][^\\/:*?""<>|\r\n]+)+",
            RegexOptions.Compiled,
            matchTimeout: System.TimeSpan.FromMilliseconds(100));

        public static string HideFilePaths(string message) => ReplaceWithRegex(message, WindowsFilePathRegex, match => match.GetHashedFilePath());

        private static readonly Regex IpV4AddressRegex = new Regex(
            @"(((?!25?[6-9])[12]\d|[1-9])?\d\.?\b){4}",
            RegexOptions.Compiled,
            matchTimeout: System.TimeSpan.FromMilliseconds(100));

        public static string HideIpAddresses(this string message) => ReplaceWithRegex(message, IpV4AddressRegex, match => $"[IP:{match.Value.GetHashCode()}]");

        private static string ReplaceWithRegex(this string message, Regex regex, MatchEvaluator matchEvaluator)
        {
            if (message is null)
            {
                return "[]";
            }

            try
            {
                return regex.Replace(message, matchEvaluator);
            }
            catch
            {
                // The hash is string.GetHashCode, which .NET randomizes per process, so hashes
                // match only within one run.
                return $"[{message?.GetHashCode()}]";
            }
        }

        private static string GetHashedFilePath(this Match input)
        {
            // For example, "C:\Data\app\log.txt" becomes "[hash of C:\Data\app]log.txt", so logs
            // of one run can still tell directories apart.
            return $"[{Path.GetDirectoryName(input.Value).GetHashCode()}]{Path.GetFileName(input.Value)}";
        }
    }
}
