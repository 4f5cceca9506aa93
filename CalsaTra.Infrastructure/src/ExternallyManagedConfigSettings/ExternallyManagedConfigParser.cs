/*
 * Parses one line of an INI-style settings file into a key, a value and a forced flag. It returns
 * None for blank, comment-only, section-header or '='-less lines.
 */
using System;
using DalnoTro.Utils;
using CalsaTra.Common.Domain.Log;
using CalsaTra.Domain.Settings.ExternallyManagedConfigSettings;

namespace CalsaTra.Infrastructure.ExternallyManagedConfigSettings; 

public class ExternallyManagedConfigParser : IExternallyManagedConfigParser {
    
    private readonly ILog _log;
    private readonly char[] _commentStartSymbols = new[] { ';', '#' };
    private readonly char _sectionStartSymbol = '[';
    private readonly string _forcedFlag = "f:";

    public ExternallyManagedConfigParser(ILog log) {
        _log = log;
    }

    public Option<(string key, string value, bool isForced)> ParseLine(string line) {
        // Everything from the first ';' or '#' onward is dropped, so "a=1 ;x" becomes "a=1 " and a
        // value cannot contain either character.
        line = line.Trim().Split(_commentStartSymbols)[0];
                        
        // A '[' anywhere in the remaining text, not only at the start, marks the line as a section
        // header and skips it.
        if (line.Length == 0 || line.IndexOf(_sectionStartSymbol) != -1) {
            return Option<(string key, string value, bool isForced)>.None;
        }
                        
        if (line.IndexOf('=') == -1) {
            _log.Warn("Malformed setting string. Missing '='.");
            return Option<(string key, string value, bool isForced)>.None;
        }

        var pair = line.Trim().Split('=');
        // For example, "f:Theme=dark" gives key Theme, value dark and forced true, while
        // "Theme=dark" gives forced false.
        var isForced = pair[0].StartsWith(_forcedFlag);
                            
        if (isForced) {
            pair[0] = pair[0].Substring(_forcedFlag.Length);
        }

        return (key: pair[0], value: pair[1], isForced: isForced);
    }
}
