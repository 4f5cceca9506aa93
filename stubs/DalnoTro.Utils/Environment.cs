// Stand-in for the maker's DalnoTro.Utils library: only the members this repository calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace DalnoTro.Utils
{
    /// <summary>Reads an INI file; a missing file, section or key reads as "".</summary>
    public class IniFile
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public IniFile(string path)
        {
            if (!File.Exists(path))
                return;

            var section = "";
            foreach (var rawLine in File.ReadAllLines(path))
            {
                var line = rawLine.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#')
                    continue;

                if (line[0] == '[' && line[^1] == ']')
                {
                    section = line[1..^1].Trim();
                    continue;
                }

                var separator = line.IndexOf('=');
                if (separator > 0)
                    _values[section + "\n" + line[..separator].Trim()] = line[(separator + 1)..].Trim();
            }
        }

        public string Read(string key, string section = null) =>
            _values.TryGetValue((section ?? "") + "\n" + key, out var value) ? value : "";
    }

    public static class EntryAssemblyInfo
    {
        private static Assembly Assembly => System.Reflection.Assembly.GetEntryAssembly();

        public static string Location => Assembly?.Location;

        public static Version Version => Assembly?.GetName().Version;

        public static string Title => Assembly?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
    }

    public static class IpParser
    {
        public static Option<IPAddress> Parse(string text) =>
            IPAddress.TryParse(text?.Trim() ?? "", out var address) ? address : Option<IPAddress>.None;
    }

    public static class HttpClientFactory
    {
        public static HttpClient Create(Uri baseAddress) => new HttpClient { BaseAddress = baseAddress };
    }
}
