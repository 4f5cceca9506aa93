// Stand-in for Hardcodet.NotifyIcon.Wpf: its TaskbarIcon, handing on to H.NotifyIcon.Wpf's TaskbarIcon.
using System.Drawing;

namespace Hardcodet.Wpf.TaskbarNotification;

/// <summary>
/// Tray icon under Hardcodet's name; IconSource, ToolTipText, ContextMenu and the rest come from
/// H.NotifyIcon's TaskbarIcon.
/// </summary>
public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
{
    /// <summary>
    /// Shows a balloon with the given title, text and icon.
    /// </summary>
    public void ShowBalloonTip(string title, string message, Icon customIcon, bool largeIcon)
    {
        ShowNotification(title, message, customIconHandle: customIcon?.Handle, largeIcon: largeIcon);
    }
}
