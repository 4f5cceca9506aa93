/*
 * Turns localized text expressions into a system notification. It logs the phrase codes and format
 * arguments, formats the message and title, then passes them with a large icon to an adapter that
 * draws the notification. Any exception raised while formatting or showing is logged instead of
 * being thrown to the caller.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CalsaTra.Common.Domain.Log;
using CalsaTra.General;

namespace CalsaTra.OsNotifications;

public class OsNotifications : IOsNotifications
{
    private readonly IOsNotificationsAdapter _osNotificationsAdapter;
    private readonly IIconFromPath _iconFromPath;

    private readonly ILog _log;

    public OsNotifications(IOsNotificationsAdapter osNotificationsAdapter, IIconFromPath iconFromPath, ILog log)
    {
        _osNotificationsAdapter = osNotificationsAdapter;
        _iconFromPath = iconFromPath;
        _log = log;
    }

    public void Show(Expression<Func<string>> message,
        object[]? messageStringFormatParams = null,
        Expression<Func<string>>? title = null,
        object[]? titleStringFormatParams = null,
        string? customIconRelativePath = null)
    {
        // Logged before formatting, so even notifications that fail to format leave a record.
        LogNotification();

        try
        {
            string? messageWithValues = message?.CompileWithParams(messageStringFormatParams);
            // A null expression, or one that formats to blank or whitespace text, throws here, and
            // the catch below turns that into a log entry.
            if (string.IsNullOrWhiteSpace(messageWithValues))
            {
                throw new ArgumentException("Message of notification is empty", nameof(message));
            }

            // A missing title stays null and is passed to the adapter unchanged.
            string? titleWithValues = title?.CompileWithParams(titleStringFormatParams);

            _osNotificationsAdapter.Show(
                titleWithValues,
                messageWithValues,
                _iconFromPath.GetLargeIcon(customIconRelativePath));
        }
        catch (Exception e)
        {
            _log.Error("Exception while trying to format and show Windows notification", e);
        }

        void LogNotification()
        {
            StringBuilder logMessageBuilder = new();
            logMessageBuilder.Append("Showing Windows Notification: Message: " + message?.GetTextsPhraseCode());
            if ((messageStringFormatParams is not null) && (messageStringFormatParams.Any()))
            {
                // For example, parameters 3 and "x" append " (3, x)".
                logMessageBuilder.Append(" (" + string.Join(", ", messageStringFormatParams) + ")");
            }

            logMessageBuilder.AppendLine();

            logMessageBuilder.Append("-->Title: " + title?.GetTextsPhraseCode());
            if ((titleStringFormatParams is not null) && (titleStringFormatParams.Any()))
            {
                logMessageBuilder.Append(" (" + string.Join(", ", titleStringFormatParams) + ")");
            }

            logMessageBuilder.AppendLine();

            _log.Info(logMessageBuilder.ToString());
        }
    }

    /// <summary>
    /// Implemented by the drawing side, which receives text that is already formatted and an icon
    /// that is already loaded.
    /// </summary>
    public interface IOsNotificationsAdapter
    {
        void Show(string title, string message, Icon customIcon);
    }
}
