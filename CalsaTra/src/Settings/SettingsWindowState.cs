/*
 * Holds the settings window layout, defaulting to not maximized, 580 by 390, at 50,50.
 */
using System.Windows;

namespace CalsaTra.Settings
{
    public class SettingsWindowState
    {
        public bool IsMaximized { get; set; } = false;
        public Size Size { get; set; } = new Size(580, 390);
        public Point Location { get; set; } = new Point(50, 50);
    }
}
