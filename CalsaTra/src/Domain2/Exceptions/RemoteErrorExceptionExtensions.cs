using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using CalsaTra.Resources;

namespace CalsaTra.Domain2.Exceptions;

/// <summary>
/// The text shown for a remote error: the Texts entry named after its error code
/// (API_&lt;code&gt;_..., the _TITLE entries left out), or the exception's own message when the
/// code is missing or has no entry.
/// </summary>
public static class RemoteErrorExceptionExtensions
{
    private static readonly Dictionary<int, PropertyInfo> TextsByErrorCode = typeof(Texts)
        .GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Select(p => (Property: p, NameParts: p.Name.Split('_')))
        .Where(t => t.NameParts.Length > 2 && t.NameParts[0] == "API" && t.NameParts[^1] != "TITLE" && int.TryParse(t.NameParts[1], out _))
        .ToDictionary(t => int.Parse(t.NameParts[1]), t => t.Property);

    public static string GetTranslatedMessage(this RemoteErrorException exception) =>
        TryGetText(exception, out var text) ? (string)text.GetValue(null) : exception.Message;

    /// <summary>
    /// A Texts entry comes as a member access, so its phrase code is the entry's name.
    /// </summary>
    public static Expression<Func<string>> GetTranslatedMessageExpression(this RemoteErrorException exception) =>
        TryGetText(exception, out var text)
            ? Expression.Lambda<Func<string>>(Expression.Property(null, text))
            : () => exception.Message;

    private static bool TryGetText(RemoteErrorException exception, out PropertyInfo text)
    {
        text = null;
        return exception.ErrorCode is int errorCode && TextsByErrorCode.TryGetValue(errorCode, out text);
    }
}
